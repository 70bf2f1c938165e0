namespace BelraLix
{
	// The generated half of UniTextDocumentView: the state property of the text it scrolls, its setter
	// running the field's change handler.
	public sealed partial class UniTextDocumentView
	{
		[System.CodeDom.Compiler.GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public UniText Text
		{
			get => text;
			set
			{
				if (ReferenceEquals(text, value)) return;
				var previous = text;
				text = value;
				ApplyTextChange(previous, value);
			}
		}
	}
}
