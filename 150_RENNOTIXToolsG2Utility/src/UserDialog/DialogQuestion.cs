namespace RENNOTIX.Tools.UserDialog
{
	/// <summary>
	/// A question put to the user: a caption, a text and the labels of the answer buttons.
	/// Dialog.Ask returns the index of the chosen label in Buttons.
	/// </summary>
	public class DialogQuestion
	{
		public const string OK = "OK";
		public const string Cancel = "Cancel";
		public const string Yes = "Yes";
		public const string No = "No";

		public static readonly string[] YesNo = { Yes, No };
		public static readonly string[] YesNoCancel = { Yes, No, Cancel };
		public static readonly string[] OKCancel = { OK, Cancel };

		public DialogQuestion(string caption, string text, string[] buttons, string defaultButton)
		{
			Caption = caption;
			Text = text;
			Buttons = buttons;
			DefaultButton = defaultButton;
		}

		public string Caption { get; private set; }
		public string Text { get; private set; }
		public string[] Buttons { get; private set; }
		public string DefaultButton { get; private set; }
	}

	/// <summary>
	/// A message shown with a single OK button.
	/// </summary>
	public class DialogMessage : DialogQuestion
	{
		public DialogMessage(string caption, string text)
			: base(caption, text, new[] { OK }, OK)
		{
		}
	}
}
