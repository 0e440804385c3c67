/*
 * Keeps an on/off timeline item's keyframes in step with the entity's "m_fTimes" and "m_bValues"
 * lists. Entity changes are read into the editor's keyframe list. Editor changes and trims are
 * written back to the entity as two parallel lists. When the stored lists are unusable, the item
 * falls back to a single keyframe of true at time 0 and saves that.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using global::RENNOTIX.Tools.Base;
using global::RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	/// <summary>
	/// A boolean on/off type item.
	/// </summary>
	[UsedImplicitly]
	internal sealed class BooleanItem : ItemBase
	{
		private readonly BooleanItemEditor itemEditor;

		/// <summary>
		/// Subscribes to the editor before reading the entity, then loads the keyframes. If the
		/// entity's lists fail the validity check, the default keyframe is written back.
		/// </summary>
		public BooleanItem(ITrack track, Entity entity)
			: base(track, entity)
		{
			itemEditor = new BooleanItemEditor(this);
			itemEditor.DataChanged += OnEditorDataChanged;

			UpdateFromProperty();
			if (!IsPropertyValid())
			{
				List<BooleanKeyFrame> defaultKeyFrames = new List<BooleanKeyFrame>();
				defaultKeyFrames.Add(new BooleanKeyFrame(0, true));

				itemEditor.KeyFrameData = defaultKeyFrames;

				OnEditorDataChanged();
			}

			Options = TrackItemOptions.ScaleResizable;
		}

		public override ITrackItemEditor Editor
		{
			get { return itemEditor; }
		}

		public override void Resize(double newLength, ItemResizeMode mode)
		{
			// An unchanged length returns before base.Resize, so neither the keyframes nor the
			// properties are touched.
			if (newLength == Length)
				return;

			switch (mode)
			{
				case ItemResizeMode.TrimLeft:
				case ItemResizeMode.TrimRight:
					TrimResize(newLength, mode);
					OnEditorDataChanged();
					break;
				// Scale leaves the stored keyframe times unchanged, and only the base resize runs.
				case ItemResizeMode.Scale:
					break;
				default:
					G2Debug.Fail("Unsupported resize mode.");
					break;
			}

			base.Resize(newLength, mode);
		}

		protected override void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
		{
			base.WhenEntityPropertyChanged(entity, propertyName, previousValue);
			UpdateFromProperty();
		}

		/// <summary>
		/// With Length 10 and a TrimLeft to 6, the offset is -4. A keyframe at 3 moves to -1 and is
		/// dropped, while one at 8 moves to 4 and is kept. TrimRight uses offset 0 and only drops
		/// keyframes past newLength.
		/// </summary>
		private void TrimResize(double newLength, ItemResizeMode mode)
		{
			double timeOffset = 0;

			if (mode == ItemResizeMode.TrimLeft)
			{
				timeOffset = newLength - Length;
			}

			// Walking backwards lets RemoveAt run without skipping entries, and stopping at index
			// 1 means the first keyframe is never removed.
			for (int i = itemEditor.KeyFrameData.Count - 1; i > 0; --i)
			{
				BooleanKeyFrame keyFrame = itemEditor.KeyFrameData[i];
				double newTime = keyFrame.time + timeOffset;

				if (newTime < 0 || newTime > newLength)
				{
					itemEditor.KeyFrameData.RemoveAt(i);
				}
				else
				{
					keyFrame.time = newTime;
				}
			}

			// Pinning the first keyframe to 0 restores the rule that IsPropertyValid requires.
			if (mode == ItemResizeMode.TrimLeft)
			{
				itemEditor.KeyFrameData[0].time = 0;
			}
		}

		/// <summary>
		/// The lists are valid only when both exist, have the same non-zero count and start at time
		/// 0.
		/// </summary>
		private bool IsPropertyValid()
		{
			object tempValue;

			EntityInstance.TryGetPropertyValue("m_fTimes", out tempValue);
			List<GameTime> times = tempValue as List<GameTime>;

			EntityInstance.TryGetPropertyValue("m_bValues", out tempValue);
			List<bool> values = tempValue as List<bool>;

			return (times != null && values != null && times.Count == values.Count &&
				times.Count > 0 && times[0].Time == 0);
		}

		private void UpdateFromProperty()
		{
			object tempValue;

			EntityInstance.TryGetPropertyValue("m_fTimes", out tempValue);
			List<GameTime> times = tempValue as List<GameTime>;

			EntityInstance.TryGetPropertyValue("m_bValues", out tempValue);
			List<bool> values = tempValue as List<bool>;

			List<BooleanKeyFrame> keyFrames = new List<BooleanKeyFrame>();

			if (times != null && values != null && times.Count == values.Count &&
				times.Count > 0 && times[0].Time == 0)
			{
				for (int i = 0; i < times.Count; ++i)
				{
					keyFrames.Add(new BooleanKeyFrame(times[i].Time, values[i]));
				}

				itemEditor.KeyFrameData = keyFrames;
			}
			
			if (!IsPropertyValid())
			{
				List<BooleanKeyFrame> defaultKeyFrames = new List<BooleanKeyFrame>
				{
					new BooleanKeyFrame(0, true)
				};

				itemEditor.KeyFrameData = defaultKeyFrames;

				OnEditorDataChanged();
			}
		}

		private void OnEditorDataChanged()
		{
			// The flag stays raised only while the two properties are written.
			IgnorePropertyChange = true;

			List<GameTime> times = new List<GameTime>();
			List<bool> values = new List<bool>();

			foreach (BooleanKeyFrame keyFrame in itemEditor.KeyFrameData)
			{
				times.Add(new GameTime(keyFrame.time));
				values.Add(keyFrame.value);
			}

			CoreEntityCommands.SetProperty(EntityInstance, "m_fTimes", times);
			CoreEntityCommands.SetProperty(EntityInstance, "m_bValues", values);

			IgnorePropertyChange = false;
		}
	}

	/// <summary>
	/// Its fields are mutable so that TrimResize can shift times in place.
	/// </summary>
	internal class BooleanKeyFrame
	{
		public double time;
		public bool value;

		public BooleanKeyFrame(double time, bool value)
		{
			this.time = time;
			this.value = value;
		}
	}
}
