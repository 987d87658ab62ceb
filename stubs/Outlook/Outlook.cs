// Stand-in for Microsoft Outlook's COM interop (Interop.Outlook), not Outlook. It holds only
// the members that src/BelbeVo/Settings/frmContacts.cs uses. The contacts come from the plain
// text file named by the environment variable BELBEVO_OUTLOOK_CONTACTS: one contact a line,
// tab-separated FirstName, LastName, HomeTelephoneNumber, MobileTelephoneNumber. Missing
// trailing fields are empty strings and blank lines are skipped. Without the variable or the
// file, constructing ApplicationClass throws a COMException, as when Outlook is not installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Outlook
{
	public enum OlDefaultFolders
	{
		olFolderContacts = 10
	}

	public interface Application
	{
		NameSpace GetNamespace(string Type);
	}

	public interface NameSpace
	{
		void Logon(object Profile, object Password, object ShowDialog, object NewSession);
		void Logoff();
		MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
	}

	public interface MAPIFolder
	{
		Folders Folders { get; }
		Items Items { get; }
	}

	public interface Folders
	{
		int Count { get; }
		MAPIFolder Item(object Index);
	}

	public interface Items
	{
		int Count { get; }
		object GetFirst();
		object GetNext();
	}

	public interface ContactItem
	{
		string FirstName { get; }
		string LastName { get; }
		string HomeTelephoneNumber { get; }
		string MobileTelephoneNumber { get; }
	}

	/// <summary>
	/// Reads the contacts file when created. The file is read again by each new instance.
	/// </summary>
	public class ApplicationClass : Application
	{
		const string ContactsVariable = "BELBEVO_OUTLOOK_CONTACTS";

		// HRESULT REGDB_E_CLASSNOTREG, what creating the COM object gives without Outlook.
		const int ClassNotRegistered = unchecked((int)0x80040154);

		NameSpace mapi;

		public ApplicationClass()
		{
			string path = Environment.GetEnvironmentVariable(ContactsVariable);
			if(string.IsNullOrEmpty(path) || !File.Exists(path))
				throw NotAvailable(ContactsVariable + " does not name a contacts file.");

			string[] lines;
			try
			{
				lines = File.ReadAllLines(path);
			}
			catch(IOException e)
			{
				throw NotAvailable(e.Message);
			}
			catch(UnauthorizedAccessException e)
			{
				throw NotAvailable(e.Message);
			}

			List<ContactItem> contacts = new List<ContactItem>();
			foreach(string line in lines)
			{
				if(line.Trim().Length == 0)
					continue;
				string[] f = line.Split('\t');
				contacts.Add(new Contact(Field(f, 0), Field(f, 1), Field(f, 2), Field(f, 3)));
			}
			mapi = new MapiNameSpace(new ContactsFolder(contacts));
		}

		static COMException NotAvailable(string reason)
		{
			return new COMException("Outlook is not available: " + reason, ClassNotRegistered);
		}

		static string Field(string[] fields, int index)
		{
			return index < fields.Length ? fields[index] : "";
		}

		/// <summary>
		/// Every namespace name gives the same MAPI namespace.
		/// </summary>
		public NameSpace GetNamespace(string Type)
		{
			return mapi;
		}
	}

	class MapiNameSpace : NameSpace
	{
		MAPIFolder contacts;

		public MapiNameSpace(MAPIFolder contacts)
		{
			this.contacts = contacts;
		}

		public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
		{
		}

		public void Logoff()
		{
		}

		public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
		{
			if(FolderType != OlDefaultFolders.olFolderContacts)
				throw new COMException("Only the contacts folder is available.");
			return contacts;
		}
	}

	/// <summary>
	/// The contacts folder. It has no subfolders.
	/// </summary>
	class ContactsFolder : MAPIFolder
	{
		Folders folders = new NoFolders();
		Items items;

		public ContactsFolder(List<ContactItem> contacts)
		{
			items = new ContactItems(contacts);
		}

		public Folders Folders
		{
			get { return folders; }
		}

		public Items Items
		{
			get { return items; }
		}
	}

	class NoFolders : Folders
	{
		public int Count
		{
			get { return 0; }
		}

		/// <summary>
		/// Outlook collections are 1-based; with no folders every index is out of range.
		/// </summary>
		public MAPIFolder Item(object Index)
		{
			throw new COMException("Array index out of bounds.");
		}
	}

	/// <summary>
	/// GetFirst restarts the walk, GetNext moves on, and both give null past the end.
	/// </summary>
	class ContactItems : Items
	{
		List<ContactItem> contacts;
		int next;

		public ContactItems(List<ContactItem> contacts)
		{
			this.contacts = contacts;
		}

		public int Count
		{
			get { return contacts.Count; }
		}

		public object GetFirst()
		{
			next = 0;
			return GetNext();
		}

		public object GetNext()
		{
			if(next >= contacts.Count)
				return null;
			return contacts[next++];
		}
	}

	class Contact : ContactItem
	{
		string firstName, lastName, home, mobile;

		public Contact(string firstName, string lastName, string home, string mobile)
		{
			this.firstName = firstName;
			this.lastName = lastName;
			this.home = home;
			this.mobile = mobile;
		}

		public string FirstName
		{
			get { return firstName; }
		}

		public string LastName
		{
			get { return lastName; }
		}

		public string HomeTelephoneNumber
		{
			get { return home; }
		}

		public string MobileTelephoneNumber
		{
			get { return mobile; }
		}
	}
}
