/*
 * Typed wrappers over ArrayList, one for each element type, that XmlSerializer and the element
 * classes use as lists. Each class adds the same three members: an Add that stores the object and
 * returns it, a hiding indexer that casts on read, and a Remove that goes straight to ArrayList.
 * Nothing checks element types on the way in, so an object stored through an ArrayList reference
 * or the inherited Add(object) is only caught when the typed indexer casts it.
 */
using System;
using System.Collections;

namespace NORNERIO.Ralbetro.InfoFile
{
	// Typed lists of the report's elements. The element classes hand out their typed Add and indexer,
	// and remove through the ArrayList base; XmlSerializer fills them through the typed Add.
	[Serializable]
	public class NameIDCollection : ArrayList
	{
		/// <summary>
		/// Returns the argument itself, so a caller can add a new object and go on working with it
		/// in one expression.
		/// </summary>
		public NameID Add(NameID obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Hides the ArrayList indexer only for callers holding the typed collection; the getter
		/// throws InvalidCastException if the slot holds another type, and
		/// ArgumentOutOfRangeException outside 0..Count-1.
		/// </summary>
		public new NameID this[int index]
		{
			get { return (NameID)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Removes the first element that Equals obj; NameID does not override Equals, so that
		/// means the same instance, and an object that is not in the list is ignored.
		/// </summary>
		public void Remove(NameID obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class ArgumentCollection : ArrayList
	{
		public Argument Add(Argument obj)
		{
			base.Add(obj);
			return obj;
		}

		public new Argument this[int index]
		{
			get { return (Argument)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(Argument obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class DialogueEventCollection : ArrayList
	{
		public DialogueEvent Add(DialogueEvent obj)
		{
			base.Add(obj);
			return obj;
		}

		public new DialogueEvent this[int index]
		{
			get { return (DialogueEvent)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(DialogueEvent obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class EventCollection : ArrayList
	{
		public Event Add(Event obj)
		{
			base.Add(obj);
			return obj;
		}

		public new Event this[int index]
		{
			get { return (Event)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(Event obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class FileCollection : ArrayList
	{
		public File Add(File obj)
		{
			base.Add(obj);
			return obj;
		}

		public new File this[int index]
		{
			get { return (File)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(File obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class SoundBankCollection : ArrayList
	{
		public SoundBank Add(SoundBank obj)
		{
			base.Add(obj);
			return obj;
		}

		public new SoundBank this[int index]
		{
			get { return (SoundBank)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(SoundBank obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class IncludedDialogueEventsDialogueEventCollection : ArrayList
	{
		public IncludedDialogueEventsDialogueEvent Add(IncludedDialogueEventsDialogueEvent obj)
		{
			base.Add(obj);
			return obj;
		}

		public new IncludedDialogueEventsDialogueEvent this[int index]
		{
			get { return (IncludedDialogueEventsDialogueEvent)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(IncludedDialogueEventsDialogueEvent obj)
		{
			base.Remove(obj);
		}
	}

	[Serializable]
	public class ReferencedStreamedFilesFileCollection : ArrayList
	{
		public ReferencedStreamedFilesFile Add(ReferencedStreamedFilesFile obj)
		{
			base.Add(obj);
			return obj;
		}

		public new ReferencedStreamedFilesFile this[int index]
		{
			get { return (ReferencedStreamedFilesFile)base[index]; }
			set { base[index] = value; }
		}

		public void Remove(ReferencedStreamedFilesFile obj)
		{
			base.Remove(obj);
		}
	}
}
