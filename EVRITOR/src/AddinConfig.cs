/*
 * Keeps a per-user, per-assembly table of settings in isolated storage, in a file named by the
 * subclass. Subclasses fill the table through Properties, call Load to replace it with the stored
 * copy and Save to write it back with binary serialization.
 */
using System;
using System.Collections;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;


namespace EVRITOR
{

	public abstract class AddinConfig
	{
		string m_Name;
		Hashtable m_Dictionary = new Hashtable();

		protected AddinConfig( string name )
		{
			ValidateNameValid( name );
			m_Name = name;
		}

		protected Hashtable Properties { get { return m_Dictionary; } }

		protected bool Load()
		{
			bool ret = false;
			try
			{
				using( IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForAssembly() )
				{
					using( IsolatedStorageFileStream stream = new IsolatedStorageFileStream( m_Name, System.IO.FileMode.Open, file ) )
					{
						BinaryFormatter f = new BinaryFormatter();
						// Any failure here, such as a missing file, unreadable data or a stored
						// object that is not a Hashtable, goes to the catch, which leaves an empty
						// table and makes Load return false.
						m_Dictionary = (Hashtable)f.Deserialize( stream );
						ret = true;
					}
				}
			}
			catch( Exception )
			{
				m_Dictionary = new Hashtable();
			}
			return ret;
		}

		public void Save()
		{
			using( IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForAssembly() )
			{
				// FileMode.Create replaces any earlier file, so the stored copy holds only the
				// current table.
				using( IsolatedStorageFileStream stream = new IsolatedStorageFileStream( m_Name, FileMode.Create, file ) )
				{
					BinaryFormatter f = new BinaryFormatter();
					f.Serialize( stream, m_Dictionary );
				}
			}
		}

		private void ValidateNameValid( string name )
		{
			if( string.IsNullOrEmpty( name ) )
			{
				throw new ArgumentException( "cannot be null or empty", "name" );
			}
			// The name becomes the storage file name, so it must be usable as one.
			if( name.IndexOfAny( Path.GetInvalidFileNameChars() ) != -1 )
			{
				throw new ArgumentException( "contains invalid charaters", "name" );
			}
		}

	}
}
