/*
 * Derives a repeatable Guid from an exception chain and turns it into a help-link string. GetID
 * walks the exception and each InnerException, writing every type's full name followed by its
 * codes from GetCodes. It then hashes that text with MD5 and uses the 16 hash bytes as the Guid.
 * SerLink wraps the Guid between a fixed prefix and a version suffix. Messages play no part, so
 * chains with the same types and codes map to the same Guid.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace Zenbevel.Exceptions
{
    internal class SerLink
    {
        public static string GetPrefix()
        {
            return "http://kb.vendor.example/errorcode/cli/ASPDE-";
        }

        public static string GetSuffix()
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            return "/0/" + v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString();
        }

        public static string Make(Guid id)
        {
            // Format "B" writes the Guid in braces with hyphens.
            return GetPrefix() + id.ToString("B") + GetSuffix();
        }
    }

    public class ExceptionInfo
    {
        System.Exception TheException;

        public ExceptionInfo(System.Exception e)
        {
            TheException = e;
        }

        public string GetSerLink()
        {
            return SerLink.Make(this.GetID());
        }

        public static string GetSerLink(System.Exception e)
        {
            return SerLink.Make(ExceptionInfo.GetID(e));
        }

        public Guid GetID()
        {
            return ExceptionInfo.GetID(TheException);
        }
        
        public static Guid GetID(System.Exception e)
        {
            string str = String.Empty;
            // Each level adds one line: a Win32Exception with native error 5 and no inner
            // exception gives its type name, "/0x" plus its HRESULT in eight hex digits, then
            // "/0x0005" and a newline.
            for (System.Exception ex = e; ex != null; ex = ex.InnerException)
            {
                str += ex.GetType().FullName;
                foreach (string code in GetCodes(ex))
                {
                    str += "/";
                    str += code;
                }
                str += "\n";
            }
            var provider = MD5.Create();            
            var hash = provider.ComputeHash(GetBytes(str));
            return new Guid(hash);
        }
        
        public List<string> GetCodes()
        {
            return GetCodes(TheException);
        }

        public static List<string> GetCodes(Exception exception)
        {
            List<string> ret = new List<string>();
            ret.Add("0x" + (Marshal.GetHRForException(exception)).ToString("X8"));
            if (exception is System.ComponentModel.Win32Exception)
            {
                ret.Add("0x" + ((exception as System.ComponentModel.Win32Exception).NativeErrorCode).ToString("X4"));
            }
            return ret;
        }

        private static byte[] GetBytes(string str)
        {
            // Copies the string's UTF-16 code units as raw bytes, two per character.
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
