/* Stand-in for the two kernel32 calls of NativeWin32 outside Windows: GetNativeSystemInfo and ExitProcess.
   WebEcs.exe.config maps kernel32.dll to this library (libkernel32.so) on Mono. */
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

/* the head of SYSTEM_INFO: the processor architecture comes first */
typedef struct
{
	unsigned short wProcessorArchitecture;
	unsigned short wReserved;
} SYSTEM_INFO_HEAD;

void GetNativeSystemInfo(SYSTEM_INFO_HEAD *lpSystemInfo)
{
	struct utsname name;
	unsigned short architecture = 0;

	if (uname(&name) == 0)
	{
		if (strcmp(name.machine, "x86_64") == 0)
			architecture = 9;	/* PROCESSOR_ARCHITECTURE_AMD64 */
		else if (strcmp(name.machine, "aarch64") == 0)
			architecture = 12;	/* PROCESSOR_ARCHITECTURE_ARM64 */
	}
	lpSystemInfo->wProcessorArchitecture = architecture;
}

void ExitProcess(unsigned int uExitCode)
{
	exit((int)uExitCode);
}
