/*
 * Creates and removes disk shares on the local machine through WMI's Win32_Share class. Sharing
 * resolves an account to its SID and wraps it in a trustee, then in one full-access inheritable
 * ACE, then in a security descriptor whose DACL holds only that entry. It then calls Create and
 * finds the new share again by its path to return a UNC name. Share and unshare normalize paths
 * with the same helper, so lookups match the stored Path.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Management;
using System.Security.AccessControl;
using System.IO;

namespace Zenbevel.Net
{
   public static class ShareFolderUtility
   {
      //share folder on own machine
      public static string ShareFolder(string folder, string shareName, string domain, string user)
      {
         // The bare user name becomes the trustee Name; the domain only affects how the SID is
         // resolved.
         NTAccount ntAccount = new NTAccount(domain, user);
         return ShareFolder(folder, shareName, ntAccount, user);
      }

      /// <summary>
      /// Share folder to Users sid
      /// </summary>
      /// <param name="folder"></param>
      /// <param name="shareName"></param>
      /// <param name="sid"></param>
      /// <returns></returns>
      public static string ShareFolder(string folder, string shareName, WellKnownSidType sid)
      {
         // The well-known SID becomes an account name here and is turned back into a SID later. A
         // null domain SID suits only types that need no domain.
         string account_name = new SecurityIdentifier(sid, null).Translate(typeof(NTAccount)).ToString();
         NTAccount ntAccount = new NTAccount(account_name);
         return ShareFolder(folder, shareName, ntAccount, account_name);
      }

      /// <summary>
      /// Share folder to specified Account
      /// </summary>
      /// <param name="folder"></param>
      /// <param name="shareName"></param>
      /// <param name="ntAccount"></param>
      /// <param name="user"></param>
      /// <returns>unc path to shared folder</returns>
      private static string ShareFolder(string folder, string shareName, NTAccount ntAccount, string user)
      {
         // Normalizing comes first because the lookup after Create compares this exact string with
         // each share's Path.
         folder = FixFolderPath(folder);

         SecurityIdentifier sid = GetSecurityIdentifier(ntAccount);
         // Each builder wraps the previous object in turn: the SID goes into a trustee, the
         // trustee into an ACE, and the ACE into a descriptor.
         ManagementObject trustee = CreateTrusteeInstance(sid, user);
         ManagementObject ace = CreateAccessControlEntry(trustee);
         ManagementObject securityDescriptor = CreateSecurityDescriptor(ace);
         
         return ShareFolder(folder, shareName, securityDescriptor);
      }

      private static string FixFolderPath(string folder)
      {
         // Relative paths resolve against the current directory, so "data\" run from C:\app
         // becomes "C:\app\data\".
         folder = Path.GetFullPath(folder);
         // An empty file name means the path ends in a separator, so "C:\app\data\" becomes
         // "C:\app\data".
         if (String.IsNullOrEmpty(Path.GetFileName(folder)))
         {
            // For a drive root such as "C:\" GetDirectoryName returns null, and the root is kept.
            folder = Path.GetDirectoryName(folder) ?? folder; // for correct sharing path mapping -- Trim '\' at end
         }
         return folder;
      }

      private static SecurityIdentifier GetSecurityIdentifier(NTAccount ntAccount)
      {
         // Translate throws when the account cannot be mapped, which stops sharing before any WMI
         // object is built.
         SecurityIdentifier sid = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
         return sid;
      }

      private static ManagementObject CreateTrusteeInstance(SecurityIdentifier sid, string user)
      {
         //Convert SID to a byte array so WMI can interpret it
         byte[] binarySID = new byte[sid.BinaryLength];
         // The buffer is sized from BinaryLength, so GetBinaryForm fills it exactly from offset 0.
         sid.GetBinaryForm(binarySID, 0);
         
         //Trustee to contain the new addition to the ACL
         ManagementObject trustee = new ManagementClass(new ManagementPath("Win32_Trustee"), null);
         trustee["Name"] = user;
         trustee["SID"] = binarySID;
         return trustee;
      }

      private static ManagementObject CreateAccessControlEntry(ManagementObject trustee)
      {
         //Ace is an access control entry in the ACL
         ManagementObject ace = new ManagementClass(new ManagementPath("Win32_Ace"), null);
         ace["AccessMask"] = 2032127; //grant full access
         // With both inherit flags, the entry also applies to files and subfolders beneath the
         // shared folder.
         ace["AceFlags"] = AceFlags.ObjectInherit | AceFlags.ContainerInherit; //Inheritance flags
         ace["AceType"] = AceType.AccessAllowed; //Access allow / deny
         ace["Trustee"] = trustee;
         return ace;
      }

      private static ManagementObject CreateSecurityDescriptor(ManagementObject ace)
      {
         //SecurityDescriptor to hold the ACE and assign it usage rights
         ManagementObject securityDescriptor = new ManagementClass(new ManagementPath("Win32_SecurityDescriptor"), null);
         securityDescriptor["ControlFlags"] = 4; //SE_DACL_PRESENT
         // The DACL holds this single allow entry, so only the chosen account gets access through
         // the share.
         securityDescriptor["DACL"] = new object[] { ace };
         return securityDescriptor;
      }

      private static string ShareFolder(string folder, string shareName, ManagementObject securityDescriptor)
      {
         string sharedPath = folder;
         string description = "ASPDE site exctracting folder.";

         //create the share (Share a folder with ACEs)
         ManagementClass shareClass = new ManagementClass("win32_share");
         ManagementBaseObject InParams = shareClass.GetMethodParameters("Create");
         InParams["Description"] = description;
         InParams["Name"] = shareName;
         InParams["Path"] = sharedPath;
         InParams["Type"] = 0x0; // Disk Drive
         InParams["MaximumAllowed"] = null; //No limit
         InParams["Access"] = securityDescriptor;
         // Any nonzero ReturnValue becomes an ApplicationException, so reaching the next line
         // means Create reported success.
         ThrowIfError(shareClass.InvokeMethod("Create", InParams, null)); //Throws ApplicationException
         // The UNC path is rebuilt from the first disk share whose Path equals the folder, and the
         // result is null if none is found.
         return GetSharePath(folder);
      }

      private static ManagementObject FindSharePathManagementObject(string localFolder)
      {
         // Every share is enumerated. Only type 0 entries whose Path equals the folder exactly,
         // case included, can match.
         ManagementObjectSearcher win32ShareQuery = new ManagementObjectSearcher("select * from win32_share");
         
         foreach (ManagementObject share in win32ShareQuery.Get())
         {
            string shareType = share["Type"].ToString();
            if (shareType == "0")
            {
               string path = share["Path"].ToString();
               if (path == localFolder)
               {
                  return share;
               }
            }
         }
         return null;
      }

      private static string GetSharePath(string localFolder)
      {
         ManagementObject share = FindSharePathManagementObject(localFolder);
         if (share != null)
         {
            // For example, machine SRV1 and share Data give \\SRV1\Data.
            string result = string.Format(@"\\{0}\{1}", 
               Environment.MachineName, share["Name"].ToString());
            return result;
         }
         return null;
      }
      
      public static void UnshareFolder(string localFolder)
      {
         // This uses the same normalization as sharing, so the path matches the stored Path. A
         // folder with no disk share is left alone without error.
         localFolder = FixFolderPath(localFolder);
         ManagementObject share = FindSharePathManagementObject(localFolder);

         if (share != null)
         {
            ManagementBaseObject outputParam = share.InvokeMethod("delete", null, null);

            // Any nonzero result of the delete call raises.
            if ((uint)outputParam.Properties["ReturnValue"].Value != 0)
            {
               throw new ApplicationException("Unable to unshare directory.");
            }
         }
      }

      private static void ThrowIfError(ManagementBaseObject outParams)
      {
         // Listed codes get specific messages, and any other nonzero code is reported with its
         // number; for example, 8 gives "Unknown Failure: 8."
         UInt32 returnValue = (UInt32)outParams.Properties["ReturnValue"].Value;

         switch (returnValue)
         {
            case 0: /*Success*/ break;
            case 2: throw new ApplicationException("Unable to share directory. Access Denied.");
            case 9: throw new ApplicationException("Unable to share directory. Invalid Name.");
            case 10: throw new ApplicationException("Unable to share directory. Invalid Level.");
            case 21: throw new ApplicationException("Unable to share directory. Invalid Parameter.");
            case 22: throw new ApplicationException("Unable to share directory. Duplicate Share.");
            case 23: throw new ApplicationException("Unable to share directory. Redirected Path.");
            case 24: throw new ApplicationException("Unable to share directory. Unknown Device or Directory.");
            case 25: throw new ApplicationException("Unable to share directory. Net Name Not Found.");
            default: throw new ApplicationException(String.Format("Unable to share directory. Unknown Failure: {0}.", returnValue));
         }
      }
   }
}
