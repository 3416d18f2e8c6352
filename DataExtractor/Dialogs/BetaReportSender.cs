/*
 * Declares a native function that submits a report built from five wide strings, along with a set
 * of outcome codes.
 */
using System.Runtime.InteropServices;

namespace DataExtractor.Dialogs
{
	internal static class BetaReportSender
	{
		[DllImport("BetaReport_enterprise.dll")]
		public static extern int SendBetaReport(
			[MarshalAs(UnmanagedType.LPWStr)]string title,
			[MarshalAs(UnmanagedType.LPWStr)]string description,
			[MarshalAs(UnmanagedType.LPWStr)]string email,
			[MarshalAs(UnmanagedType.LPWStr)]string name,
			[MarshalAs(UnmanagedType.LPWStr)]string files
			);

		/// <summary>
		/// Values run from 0 for Success to 3, in declaration order.
		/// </summary>
		public enum ResultCode
		{
			Success,
			CriticalError,
			TotalAttachmentSizeIsTooLarge,
			SingleAttachmentSizeIsTooLarge
		}
	}
}
