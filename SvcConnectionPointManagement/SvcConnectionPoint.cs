using System;
using System.DirectoryServices;
using System.Reflection;

namespace SvcConnectionPointManagement
{
    /// <summary>
    /// Wraps one serviceConnectionPoint entry; setters only stage values, and Commit() writes them
    /// all to the directory at once.
    /// </summary>
    public class SvcConnectionPoint
    {
        private DirectoryEntry SCPEntry = null;

        public string dnsName
        {
            get
            {
                // To get serviceDNSName we just need to call SCPEntry.Properties["serviceDNSName"].Value.
                if (SCPEntry != null)
                {
                    // Throws if the attribute is not set on the entry, since Value is then null;
                    // only a null SCPEntry yields an empty string.
                    return SCPEntry.Properties["serviceDNSName"].Value.ToString();
                }

                return "";
            }

            // Throws if no entry was given; the change stays local until Commit() is called.
            set
            {
                // To set serviceDNSName to another value we just need to call SCPEntry.Properties["serviceDNSName"].Value = value;
                // Don't forget to call Commit() so as changes to be saved within ADSI.
                SCPEntry.Properties["serviceDNSName"].Value = value;
            }
        }

        public string svcBinding
        {
            get
            {
                // To get serviceBindingInformation we just need to call SCPEntry.Properties["serviceBindingInformation"].Value.
                if (SCPEntry != null)
                {
                    return SCPEntry.Properties["serviceBindingInformation"].Value.ToString();
                }

                return "";
            }

            set
            {
                // To set serviceBindingInformation to another value we just need to call SCPEntry.Properties["serviceBindingInformation"].Value = value;
                // Don't forget to call Commit() so as changes to be saved within ADSI.
                SCPEntry.Properties["serviceBindingInformation"].Value = value;
            }
        }

        public string svcKeyword
        {
            get
            {
                // To get keywords we just need to call SCPEntry.Properties["keywords"].Value.
                if (SCPEntry != null)
                {
                    return SCPEntry.Properties["keywords"].Value.ToString();
                }

                return "";
            }

            set
            {
                // To set keywords to another value we just need to call SCPEntry.Properties["keywords"].Value = value;
                // Don't forget to call Commit() so as changes to be saved within ADSI.
                SCPEntry.Properties["keywords"].Value = value;
            }
        }

        /// <summary>
        /// Turns an ADSI IADsLargeInteger COM object into one 64-bit value by reading its HighPart
        /// and LowPart through late binding.
        /// </summary>
        private static long ConvertADSLargeIntegerToInt64(object adsLargeInteger)
        {
            // Mono hands LDAP values back as text (none where the server keeps no USN), never as an IADsLargeInteger.
            if (adsLargeInteger == null || adsLargeInteger is string) return Convert.ToInt64(adsLargeInteger);

            // The 64 bit value is held in two separate properties.
            // We read both values, HighPart & LowPart.

            Int32 High = (Int32)adsLargeInteger.GetType().InvokeMember("HighPart",
                                        BindingFlags.GetProperty,
                                        null, adsLargeInteger, null);

            Int32 Low = (Int32)adsLargeInteger.GetType().InvokeMember("LowPart",
                                        BindingFlags.GetProperty,
                                        null, adsLargeInteger, null);

            // The low half is read as signed Int32, so it is cast to UInt32 before adding;
            // otherwise a low part with its top bit set would subtract. Example: High=1, Low=-1
            // gives 0x100000000 + 0xFFFFFFFF = 8589934591.
            return (((Int64)High) * 0x100000000) + (UInt32)Low;
        }

        public Int64 usnChanged
        {
            get 
            {
                if (SCPEntry != null)
                {
                    // uSNChanged is not in the searcher's PropertiesToLoad, so this reads it
                    // through the DirectoryEntry itself.
                    return ConvertADSLargeIntegerToInt64(SCPEntry.Properties["uSNChanged"].Value);
                }

                return 0;
            }
        }

        // This class constructor sets a SCPEntry private member.
        // Note that the SCP is already loaded in AD. When you call the constructor You have to set this
        // parameter, most probable using SvcConnectionPointMgr::FindConnectionPoints() method.
        public SvcConnectionPoint(System.DirectoryServices.DirectoryEntry scp)
        {
            // The entry is kept, not copied, so changes made through it elsewhere show up here
            // too.
            SCPEntry = scp;
        }

        // Makes to save the changes into the AD.
        public bool Commit()
        {
            // Any failure from the directory surfaces as an exception, so the returned true
            // carries no extra information.
            SCPEntry.CommitChanges();

            return true;
        }

    } // SvcConnectionPoint
}
