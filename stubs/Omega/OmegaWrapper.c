/*
 * Stand-in for the native image filter Omega\OmegaWrapper.dll and for the one Win32 call
 * (kernel32 SetDllDirectory) that the plug-in (001_DentalScannerWrapper) makes to find it.
 * Neither exists on this machine: the real filter is outside code that is not available, and
 * kernel32 is Windows. Mono maps both imports to this library (DentalScannerWrapper.dll.config).
 *
 * SetDllDirectory records the directory and succeeds.
 * OmegaFilter reads the input TIFF and writes it unchanged to the output path; it does no
 * filtering. It returns the plug-in's OmegaFilterErrorCodes: OMEGA_E_PARAM for a missing input,
 * output or XML file, OMEGA_E_XMLREAD for an XML file that is not XML, OMEGA_E_IMAGESIZE for an
 * input that is not a TIFF. The plug-in passes Windows paths, so '\' is read as '/'.
 *
 * Build: gcc -shared -fPIC -o libOmegaWrapper.so OmegaWrapper.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { OMEGA_OK = 0, OMEGA_E_PARAM, OMEGA_E_IMAGESIZE, OMEGA_E_XMLREAD };

static char dll_directory[4096];

int SetDllDirectory(const char *path)
{
	snprintf(dll_directory, sizeof dll_directory, "%s", path ? path : "");
	return 1;
}

static char *unix_path(const char *path)
{
	char *p, *copy = strdup(path);
	for (p = copy; *p; p++)
		if (*p == '\\')
			*p = '/';
	return copy;
}

static FILE *open_path(const char *path, const char *mode)
{
	char *unix_name;
	FILE *f;
	if (path == NULL || *path == '\0')
		return NULL;
	unix_name = unix_path(path);
	f = fopen(unix_name, mode);
	free(unix_name);
	return f;
}

int OmegaFilter(const char *tiff_in, const char *tiff_out, const char *xml_path)
{
	unsigned char head[4], buffer[65536];
	size_t n;
	int c;
	FILE *in, *out, *xml;

	xml = open_path(xml_path, "rb");
	if (xml == NULL)
		return OMEGA_E_PARAM;
	while ((c = fgetc(xml)) == ' ' || c == '\t' || c == '\r' || c == '\n' || c == 0xEF || c == 0xBB || c == 0xBF)
		;
	fclose(xml);
	if (c != '<')
		return OMEGA_E_XMLREAD;

	in = open_path(tiff_in, "rb");
	if (in == NULL)
		return OMEGA_E_PARAM;
	if (fread(head, 1, 4, in) != 4
		|| !((head[0] == 'I' && head[1] == 'I' && head[2] == 42 && head[3] == 0)
			|| (head[0] == 'M' && head[1] == 'M' && head[2] == 0 && head[3] == 42)))
	{
		fclose(in);
		return OMEGA_E_IMAGESIZE;
	}
	out = open_path(tiff_out, "wb");
	if (out == NULL)
	{
		fclose(in);
		return OMEGA_E_PARAM;
	}
	fwrite(head, 1, 4, out);
	while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
		fwrite(buffer, 1, n, out);
	fclose(in);
	fclose(out);
	return OMEGA_OK;
}
