using System;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Result of checking a code against the object profiles, as combinable flags. No flag set
	/// (OK, Valid, CorrectData, NotValidated) means nothing wrong was found.
	/// </summary>
	[Flags]
	public enum ScDataState
	{
		OK = 0, Valid = 0, CorrectData = 0, NotValidated = 0,
		NoScCode = 1,
		EmptyCodeString = 2,
		NoScProf = 4,
		EmptyProfString = 8,
		ProfileNotFound = 16,
		ObjectNotFound = 32,
		/// <summary>The object data were changed in the drawing.</summary>
		Touched = 64,
		/// <summary>The object was added to the drawing since the last check.</summary>
		NewEntry = 128
	}
}
