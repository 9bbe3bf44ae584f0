/*
 * Plain stand-in for Windows' Kernel32.dll, built as libKernel32.so; the library's dllmap
 * (Braveren.AppFramework.dll.config) points Kernel32.dll at it. It lets GBTools.Beep run:
 * there is no speaker to drive, so it rings the terminal bell on stderr and reports success.
 */
#include <stdio.h>

int Beep(unsigned int dwFreq, unsigned int dwDuration)
{
	fputc('\a', stderr);
	fflush(stderr);
	return 1;
}
