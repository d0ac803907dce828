namespace DUIapp
{
	/// <summary>
	/// A flag shared between threads; the object itself is what they lock.
	/// </summary>
	internal class BoolObj
	{
		public volatile bool Bool;

		public BoolObj(bool value) { Bool = value; }
	}
}
