using System;

using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

/// <summary>
/// Exceptions that occur during parsing.
/// </summary>
public class ParsingException : Exception {
	/// <summary>
	/// Suggested corrective action for the error; empty when the caller gives none.
	/// </summary>
	public string correctiveAction;

	/// <summary>
	/// Initializes a new instance of the <see cref="ParsingException"/> class.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="correctiveAction">Corrective action.</param>
	public ParsingException(string message, string correctiveAction = "") : base(message) {
		this.correctiveAction = correctiveAction;
	}
}
