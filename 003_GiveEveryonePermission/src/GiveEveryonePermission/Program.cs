/*
 * Takes a single directory path argument, expands any [CommonAppDataFolder] token to the
 * machine-wide application data folder, creates the directory if needed, and adds an inheritable
 * Allow rule giving the world SID broad read, write, modify and delete rights. The outcome is
 * reported only through the exit code: 0 on success, 1 for a wrong argument count, 10 for any
 * exception.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GiveEveryonePermission
{
  class Program
  {
    private enum ExitCode : int
    {
      Success = 0, WrongParams = 1, UnknownError = 10
    }

    static int Main( string[] args )
    {
      if ( args.Length != 1 )
        return (int)ExitCode.WrongParams;

      string path = args[ 0 ];
      if ( path.Contains( "[CommonAppDataFolder]" ) )
      {
        string commonAppDataFolderName = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
        // Adds a trailing separator when missing, so "[CommonAppDataFolder]App" becomes the
        // folder, a separator, then "App", rather than the folder name run together with "App".
        if ( commonAppDataFolderName[ commonAppDataFolderName.Length - 1 ] != Path.DirectorySeparatorChar )
          commonAppDataFolderName += Path.DirectorySeparatorChar;
        path = path.Replace( "[CommonAppDataFolder]", commonAppDataFolderName );
      }

      try
      {
        if ( !Directory.Exists( path ) )
          Directory.CreateDirectory( path );
        
        var directorySecurity = Directory.GetAccessControl( path );
        var everyoneSID = new SecurityIdentifier( WellKnownSidType.WorldSid, null );

        const FileSystemRights rights = FileSystemRights.Read | FileSystemRights.Write | FileSystemRights.Modify | FileSystemRights.ListDirectory |
          FileSystemRights.ReadAndExecute | FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | 
          FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | 
          FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | 
          FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
        // Container and object inheritance with no propagation limits make the rule apply to the
        // directory and everything beneath it, including items created later.
        const InheritanceFlags inheritanceFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
        var accessRule = new FileSystemAccessRule( everyoneSID, rights, inheritanceFlags, PropagationFlags.None, AccessControlType.Allow );

        // This only changes the in-memory security descriptor; nothing on disk changes until
        // SetAccessControl writes it back.
        directorySecurity.AddAccessRule( accessRule );
        Directory.SetAccessControl( path, directorySecurity );

        return (int)ExitCode.Success;
      }
      catch
      {
        // Every failure, such as access denied or an invalid path, becomes the same code with no
        // message.
        return (int)ExitCode.UnknownError;
      }
    }
  }
}
