using System;

namespace EVRITOR
{

	/// <summary>
	/// Checks of method arguments; each throws an exception that names the argument.
	/// </summary>
	public static class ArgTest
	{
		/// <summary>Throws ArgumentException when the string is null or empty.</summary>
		public static void IsNotNullOrEmpty( string value, string name )
		{
			if( string.IsNullOrEmpty( value ) )
			{
				throw new ArgumentException( "cannot be null or empty", name );
			}
		}

		/// <summary>Throws ArgumentNullException when the value is null.</summary>
		public static void IsNotNull( object value, string name )
		{
			if( value == null )
			{
				throw new ArgumentNullException( name );
			}
		}
	}
}
