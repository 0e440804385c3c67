/*
 * Draws a fixed sample screenplay: two roles, each with an act bar, and two one-liners chained by
 * conditions, laid out in waves from left to right. OnPaint builds the elements again on every
 * paint and links them through start conditions that other elements create. It then keeps painting
 * each element whose start conditions have all been met, shifting every wave 20 pixels further
 * right. An element's state conditions are told their positions while it paints, but they count as
 * met only in the next wave, so dependents appear one column later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using TelmeVex;
using Color = System.Drawing.Color;

namespace RENNOTIX.Editor.Addons.ScreenplayEditor
{
    public class ScreenplayControl : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary> 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ScreenplayControl";
            this.Size = new System.Drawing.Size(525, 363);

            this.ResumeLayout(false);
        }

        #endregion

        public ScreenplayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the sample graph on each call. Arthur's and Bob's act behaviors start on the
        /// shared always-true condition, one1 waits on both behaviors' conditions, and one2 waits
        /// on one1's condition.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            List<IElement> lElements = new List<IElement>();
            // One instance is shared by both behaviors and seeded as already met, because
            // conditions are matched by reference.
            BoolCondition bAlwaysTrue = new BoolCondition();

            // Arthur's act bar sits at y 10 and his one-liner row at 30; Bob's are at 80 and 100.
            Role roleArthur = new Role(10);
            Role roleBob = new Role(80);

            ActBehavior bArthur = new ActBehavior(roleArthur);
            {
                lElements.Add(bArthur);
                bArthur.GetStartConditions().Add(bAlwaysTrue);
            }

            ActBehavior bBob = new ActBehavior(roleBob);
            {
                lElements.Add(bBob);
                bBob.GetStartConditions().Add(bAlwaysTrue);
            }

            Oneliner one1 = new Oneliner(roleArthur);
            {
                lElements.Add(one1);
                one1.GetStartConditions().Add(bArthur.CreateCondition());
                one1.GetStartConditions().Add(bBob.CreateCondition());
            }

            Oneliner one2 = new Oneliner(roleBob);
            {
                lElements.Add(one2);
                one2.GetStartConditions().Add(one1.CreateCondition());
            }

            List<ICondition> lPassedConditions = new List<ICondition>();
            // Conditions met during a wave collect here and join lPassedConditions only at the
            // start of the next wave, so an element cannot unlock another within the same pass.
            List<ICondition> newPassedConditions = new List<ICondition>() {bAlwaysTrue};

            List<IElement> lPassed = new List<IElement>();

            int iAggregatedShift = 0;
            bool bAllPassed = false;
            // With the sample graph, wave 1 (x 20) paints both behaviors, wave 2 (x 40) paints
            // one1, wave 3 (x 60) paints one2, and wave 4 paints nothing, so the loop ends.
            // Elements whose conditions never all pass are left unpainted.
            while (!bAllPassed)
            {

                iAggregatedShift += 20;
                lPassedConditions.AddRange(newPassedConditions);
                
                // Stays true only if this wave paints no new element, which ends the loop.
                bAllPassed = true;
                foreach (IElement element in lElements)
                {
                    // lPassed keeps each element from being painted more than once.
                    if (!lPassed.Contains(element))
                    {
                        if (IsAllConditionsInPassed(lPassedConditions, element.GetStartConditions()))
                        {
                            lPassed.Add(element);
                            element.OnPaint(pe, iAggregatedShift);
                            newPassedConditions.AddRange(element.GetStateConditions());
                            bAllPassed = false;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Returns true when every start condition is found in passedConditions by List.Contains;
        /// an empty start list always passes.
        /// </summary>
        private bool IsAllConditionsInPassed(List<ICondition> passedConditions, List<ICondition> startConditions)
        {
            foreach (ICondition condition in startConditions)
            {
                if (!passedConditions.Contains(condition))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Something drawn on the timeline: x is the wave position chosen by ScreenplayControl, start
    /// conditions decide when it is drawn, and state conditions are what it offers to other
    /// elements.
    /// </summary>
    interface IElement
    {
        void OnPaint(PaintEventArgs pe, int x);

        List<ICondition> GetStateConditions();

        List<ICondition> GetStartConditions();
    }

    /// <summary>
    /// A dependency marker that an element positions while painting; GetX reports the last x it was
    /// given.
    /// </summary>
    interface ICondition
    {
        void OnPaint(PaintEventArgs pe, int x, int y);

        int GetX();
    }

    /// <summary>
    /// Holds a role's vertical position: act bars draw at y, and one-liners and condition markers
    /// draw 20 pixels below.
    /// </summary>
    class Role
    {
        private int y;

        public Role(int y)
        {
            this.y = y;
        }

        public int GetActPos()
        {
            return y;
        }

        public int GetOnlinerPos()
        {
            return y + 20;
        }
    }

    class ActBehavior : IElement
    {
        private Role role;
        private List<ICondition> m_aStartConditions = new List<ICondition>();
        private List<ICondition> m_aStateConditions = new List<ICondition>();

        public ActBehavior(Role role)
        {
            this.role = role;
        }

        /// <summary>
        /// Draws a 100 by 20 green bar on the role's act row, then places its state conditions 30
        /// pixels apart on the one-liner row, starting 30 right of x; at x 20 the first two land at
        /// 50 and 80.
        /// </summary>
        public void OnPaint(PaintEventArgs pe, int x)
        {
            int length = 100;
            int width = 20;
            
            Color color = Color.Green;
            Graphics g = pe.Graphics;
            Rectangle rect = new Rectangle(x, role.GetActPos(), length, width);
            
            NxPaint.FillRect(g, rect, color);

            int shiftCondition = x + 30;

            foreach (ICondition condition in m_aStateConditions)
            {
                condition.OnPaint(pe, shiftCondition, role.GetOnlinerPos());
                shiftCondition += 30;
            }
        }

        public List<ICondition> GetStartConditions()
        {
            return m_aStartConditions;
        }

        public List<ICondition> GetStateConditions()
        {
            return m_aStateConditions;
        }

        /// <summary>
        /// Creates a new condition owned by this behavior, met once the behavior has been painted;
        /// each call adds another one.
        /// </summary>
        public ICondition CreateCondition()
        {
            ICondition condition = new BoolCondition();
            m_aStateConditions.Add(condition);
            return condition;
        }
    }
 
    class Oneliner : IElement
    {
        private Role role;
        private List<ICondition> m_aStartConditions = new List<ICondition>();
        private List<ICondition> m_aStateConditions = new List<ICondition>();

        public Oneliner(Role role)
        {
            this.role = role;
        }

        /// <summary>
        /// Works like ActBehavior.OnPaint but draws an 80 by 20 red bar on the role's one-liner
        /// row.
        /// </summary>
        public void OnPaint(PaintEventArgs pe, int x)
        {
            int length = 80;
            int width = 20;

            Color color = Color.Red;
            Graphics g = pe.Graphics;
            Rectangle rect = new Rectangle(x, role.GetOnlinerPos(), length, width);
            
            NxPaint.FillRect(g, rect, color);

            int shiftCondition = x + 30;

            foreach (ICondition condition in m_aStateConditions)
            {
                condition.OnPaint(pe, shiftCondition, role.GetOnlinerPos());
                shiftCondition += 30;
            }
        }

        public List<ICondition> GetStartConditions()
        {
            return m_aStartConditions;
        }

        public List<ICondition> GetStateConditions()
        {
            return m_aStateConditions;
        }

        public ICondition CreateCondition()
        {
            ICondition condition = new BoolCondition();
            m_aStateConditions.Add(condition);
            return condition;
        }
    }

    class BoolCondition : ICondition
    {
        /// <summary>
        /// Zero until OnPaint records a position; the condition itself draws nothing.
        /// </summary>
        private int x = 0;

        public void OnPaint(PaintEventArgs pe, int x, int y)
        {
            this.x = x;
        }

        public int GetX()
        {
            return x;
        }
    }
}
