// Stands in for the managed Win32 file-security library (Microsoft.Win32.Security) that
// Utils.resetAcl uses. On this system a file's access list is its POSIX permission bits: one
// allow entry per permission class (owner, group, others) holding that class's read/write/execute.
using System;
using System.Collections.Generic;
using Mono.Unix;

namespace Microsoft.Win32.Security
{
	public enum SECURITY_INFORMATION : uint
	{
		DACL_SECURITY_INFORMATION = 4
	}

	[Flags]
	public enum AceFlags : byte
	{
		INHERITED_ACE = 16
	}

	/// <summary>
	/// Rights of one permission class, as the POSIX bits read (4), write (2), execute (1).
	/// </summary>
	[Flags]
	public enum AccessType : uint
	{
		Execute = 1,
		Write = 2,
		Read = 4
	}

	/// <summary>
	/// Whom an entry applies to: the owner, the group or others, kept as the bit offset of that
	/// class in the file mode.
	/// </summary>
	public class Sid
	{
		internal readonly int shift;

		internal Sid(int shift)
		{
			this.shift = shift;
		}
	}

	public abstract class Ace
	{
		protected Ace(Sid sid, AccessType accessType)
		{
			Sid = sid;
			AccessType = accessType;
		}

		public Sid Sid { get; }
		public AccessType AccessType { get; }
	}

	public abstract class AceAccess : Ace
	{
		protected AceAccess(Sid sid, AccessType accessType) : base(sid, accessType)
		{
		}
	}

	/// <summary>
	/// Grants the rights to the class. The flags are not kept: POSIX bits have no inheritance.
	/// </summary>
	public class AceAccessAllowed : AceAccess
	{
		public AceAccessAllowed(Sid sid, AccessType accessType, AceFlags flags) : base(sid, accessType)
		{
		}
	}

	public abstract class Acl
	{
		protected readonly List<Ace> aces = new List<Ace>();

		public int AceCount
		{
			get { return aces.Count; }
		}

		public Ace GetAce(int index)
		{
			return aces[index];
		}
	}

	public class Dacl : Acl
	{
		public void AddAce(AceAccess ace)
		{
			aces.Add(ace);
		}
	}

	/// <summary>
	/// The permissions read from a file or folder; SetFileSecurity writes the held access list back
	/// as a file mode.
	/// </summary>
	public class SecurityDescriptor : IDisposable
	{
		public Dacl Dacl { get; private set; }

		public static SecurityDescriptor GetFileSecurity(string fileName, SECURITY_INFORMATION secInfo)
		{
			int mode = (int)UnixFileSystemInfo.GetFileSystemEntry(fileName).FileAccessPermissions;
			Dacl dacl = new Dacl();
			for (int shift = 6; shift >= 0; shift -= 3)
				dacl.AddAce(new AceAccessAllowed(new Sid(shift), (AccessType)((mode >> shift) & 7), 0));
			return new SecurityDescriptor { Dacl = dacl };
		}

		public void SetDacl(Dacl dacl, bool defaulted)
		{
			Dacl = dacl;
		}

		/// <summary>
		/// Sets the mode to the union of the entries' rights; a plain file takes only read and
		/// write, since execute on a folder means "may enter" and is not a file right.
		/// </summary>
		public void SetFileSecurity(string fileName, SECURITY_INFORMATION secInfo)
		{
			UnixFileSystemInfo target = UnixFileSystemInfo.GetFileSystemEntry(fileName);
			AccessType rights = target.IsDirectory ? AccessType.Read | AccessType.Write | AccessType.Execute : AccessType.Read | AccessType.Write;
			int mode = 0;
			for (int i = 0; i < Dacl.AceCount; i++)
				mode |= (int)(Dacl.GetAce(i).AccessType & rights) << Dacl.GetAce(i).Sid.shift;
			target.FileAccessPermissions = (FileAccessPermissions)mode;
		}

		public void Dispose()
		{
		}
	}
}
