/*
 * Plain stand-in for Windows' mscoree.dll, built as libmscoree.so. It lets DotNetVersion run:
 * GetCORVersion fills the caller's buffer with the runtime version string in UTF-16, as the
 * CLR 4 (which the net48 library runs as) reports it.
 */
#include <stdint.h>

#define S_OK 0
#define E_POINTER ((intptr_t)(int32_t)0x80004003)
#define ERROR_INSUFFICIENT_BUFFER_HR ((intptr_t)(int32_t)0x8007007A)

static const char version[] = "v4.0.30319";

/* cchBuffer and *dwLength count wide characters, the terminating zero included. */
intptr_t GetCORVersion(uint16_t *pbBuffer, uint32_t cchBuffer, uint32_t *dwLength)
{
	uint32_t i, len = sizeof(version);

	if (!dwLength) return E_POINTER;
	*dwLength = len;
	if (!pbBuffer || cchBuffer < len) return ERROR_INSUFFICIENT_BUFFER_HR;
	for (i = 0; i < len; i++) pbBuffer[i] = (uint16_t)(unsigned char)version[i];
	return S_OK;
}
