/*
 * Holds one weapon's combat settings: a name plus four ranges, with the burst bullet count as
 * integers and the other three as floats, which the G2 attributes map to named fields. The string
 * properties are the editing path. Their setters parse text such as "2..5", "2,5" or "3" through
 * ParseFromString, and their getters format the range back as "min .. max", so a round trip
 * normalizes the text. GetLowestValue and GetHighestValue scan all four ranges together, and
 * GetParameterByIndex exposes them by position as float ranges.
 */
using System;
using System.ComponentModel;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.CombatConfigurationEditorUI
{
    [G2TypeAttribute("SCombatConfigurationWeaponData"), Serializable()]
    public class WeaponData
    {
        /// <summary>The name of this weapon.</summary>
        [G2NameAttribute("m_sWeapon")]
        public string weapon;

        [G2NameAttribute("m_nBurstBulletCount")]
        public NRange burstBulletCount;
        [G2NameAttribute("m_fTimeBetweenBursts")]
        public FRange timeBetweenBursts;
        [G2NameAttribute("m_fShootTime")]
        public FRange shootTime;
        [G2NameAttribute("m_fShootCooldown")]
        public FRange shootCooldown;

        /// <summary>
        /// Each default is a single value, so min equals max: burst 1 .. 1, shoot time 3 .. 3, and
        /// the other two 1 .. 1.
        /// </summary>
        public WeaponData()
        {
            weapon = "HandGun";
            burstBulletCount = NRange.ParseFromString("1");
            shootTime = FRange.ParseFromString("3");
            timeBetweenBursts = FRange.ParseFromString("1");
            shootCooldown = FRange.ParseFromString("1");
        }

        /// <summary>
        /// Copies the range references, not the ranges, so the new object and InWeaponData share
        /// range instances until a property setter replaces one.
        /// </summary>
        public WeaponData(WeaponData InWeaponData)
        {
            weapon = InWeaponData.weapon;
            burstBulletCount = InWeaponData.burstBulletCount;
            shootTime = InWeaponData.shootTime;
            timeBetweenBursts = InWeaponData.timeBetweenBursts;
            shootCooldown = InWeaponData.shootCooldown;
        }

        public string Weapon
        {
            set
            {
                weapon = value;
            }
            get
            {
                return weapon;
            }
        }

        /// <summary>
        /// If the text fails to parse, ParseFromString throws before the assignment, so the stored
        /// range stays as it was. An empty string also throws, because its single empty piece goes
        /// to int.Parse.
        /// </summary>
        public string BurstBulletCount
        {
            set
            {
                burstBulletCount = NRange.ParseFromString(value);
            }
            get
            {
                return burstBulletCount.ToString();
            }
        }

        public string TimeBetweenBursts
        {
            set
            {
                timeBetweenBursts = FRange.ParseFromString(value);
            }
            get
            {
                return timeBetweenBursts.ToString();
            }
        }

        public string ShootTime
        {
            set
            {
                shootTime = FRange.ParseFromString(value);
            }
            get
            {
                return shootTime.ToString();
            }
        }

        public string ShootCooldown
        {
            set
            {
                shootCooldown = FRange.ParseFromString(value);
            }
            get
            {
                return shootCooldown.ToString();
            }
        }

        /// <summary>
        /// Starts at 1000000 and keeps the smaller of that and each range's lower end, with the
        /// integer burst count converted to float. With the defaults the result is 1 and
        /// GetHighestValue gives 3.
        /// </summary>
        public float GetLowestValue()
        {
            float currentLowest = 1000000;
            currentLowest = Math.Min(currentLowest, burstBulletCount.GetLowestValue());
            currentLowest = Math.Min(currentLowest, timeBetweenBursts.GetLowestValue());
            currentLowest = Math.Min(currentLowest, shootTime.GetLowestValue());
            currentLowest = Math.Min(currentLowest, shootCooldown.GetLowestValue());
            return currentLowest;
        }

        public float GetHighestValue()
        {
            float currentHighest = -1000000;
            currentHighest = Math.Max(currentHighest, burstBulletCount.GetHighestValue());
            currentHighest = Math.Max(currentHighest, timeBetweenBursts.GetHighestValue());
            currentHighest = Math.Max(currentHighest, shootTime.GetHighestValue());
            currentHighest = Math.Max(currentHighest, shootCooldown.GetHighestValue());
            return currentHighest;
        }

        /// <summary>
        /// Index 0 builds a new float range by formatting the integer burst range and parsing it
        /// again. Indexes 1 to 3 return the stored objects themselves, so changing their fields
        /// changes this weapon. Any other index returns a new 0 .. 0 range.
        /// </summary>
        public FRange GetParameterByIndex(int index)
        {
            if (index == 0)
            {
                return FRange.ParseFromString(burstBulletCount.ToString());
            }
            if (index == 1)
            {
                return timeBetweenBursts;
            }
            if (index == 2)
            {
                return shootTime;
            }
            if (index == 3)
            {
                return shootCooldown;
            }
            return FRange.ParseFromString("0");
        }
    }
}
