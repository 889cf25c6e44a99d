using System;
using System.Runtime.InteropServices;

namespace NativeWin32
{
	/**********************************************************************************************************
	* Win32Api - The Win32 calls of the agent (kernel32, user32, oleacc)
	***********************************************************************************************************
	* Uses:		kernel32 (outside Windows, the kernel32 stand-in that WebEcs.exe.config maps it to)
	*			user32, oleacc (Windows only)
	***********************************************************************************************************/
	public class Win32Api
	{
		/// <summary>
		/// Sequential layout keeps the native SYSTEM_INFO field order. The IntPtr and UIntPtr
		/// fields make the struct size follow the process bitness, so it fits a 32-bit or a 64-bit
		/// caller.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEM_INFO
		{
			public ushort wProcessorArchitecture;
			public ushort wReserved;
			public uint dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public UIntPtr dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			public ushort wProcessorLevel;
			public ushort wProcessorRevision;
		}

		/// <summary>
		/// With this flag, SendMessageTimeout returns early instead of waiting the full timeout
		/// when the target window's thread is judged hung.
		/// </summary>
		public const uint SMTO_ABORTIFHUNG = 0x0002;

		[DllImport("kernel32.dll")]
		public static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

		[DllImport("kernel32.dll")]
		public static extern void ExitProcess(uint uExitCode);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out UIntPtr lpdwResult);

		/// <summary>
		/// PreserveSig false turns a failing HRESULT into an exception, and the returned interface
		/// pointer becomes the method's return value.
		/// </summary>
		[DllImport("oleacc.dll", PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public static extern object ObjectFromLresult(UIntPtr lResult, [MarshalAs(UnmanagedType.LPStruct)] Guid refiid, IntPtr wParam);
	}
}

namespace WebEcs
{
	// the agent's classes call NativeWin32.X from namespace WebEcs, which binds to this name
	public class NativeWin32 : global::NativeWin32.Win32Api
	{
	}
}
