/*
 * winmm_stub.c - stand-in for Windows' WinMM PlaySound, for running BelbeVo under Mono on Linux.
 *
 * It PLAYS NOTHING. It only logs what it was asked to play: one line
 *
 *     PlaySound <name> <flags>
 *
 * appended to the file named by the environment variable BELBEVO_SOUND_LOG, or written to
 * stderr when that variable is unset or empty (or the file cannot be opened). Each line is
 * flushed at once. It always returns 1 (TRUE), as Windows does when the sound was started.
 * <flags> is printed in hex (0x20001 = SND_FILENAME | SND_ASYNC).
 *
 * Managed side (src/BelbeVo/Sound.cs):
 *     [DllImport("WinMM.dll")] public static extern bool PlaySound(byte[] wfname, int fuSound);
 * called with Encoding.ASCII.GetBytes(name + "\0"): the name and its terminating NUL. Mono
 * passes a blittable byte[] as a pointer to its first element, and
 * nothing tells us the length. So the name is read with a heuristic, and never more than
 * NAME_MAX_READ (260, Windows' MAX_PATH) bytes:
 *   - reading stops right after the first ".wav" (case-insensitive) - every name BelbeVo
 *     passes ends in ".wav", so this ends the name exactly where its NUL is and no byte
 *     past the array is read (a name with ".wav" earlier in it, e.g. "x.wav/y.wav", would be
 *     cut after the first one; BelbeVo passes no such name);
 *   - otherwise it stops at the first byte that is not printable ASCII (0x20..0x7e), which
 *     includes a NUL if the caller did pass a terminated string.
 * Caveat: in the fallback case, the bytes after the managed array belong to whatever the
 * runtime put there (padding, the next object's header); if those happen to be printable they
 * end up in the log. Mono's array header does store the length just before the data, but that
 * is a runtime internal, so it is deliberately not used here. A NULL pointer (Windows'
 * PlaySound(NULL, ...) which stops sounds) is logged as "(null)".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define NAME_MAX_READ 260

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;

static size_t name_length(const unsigned char *p)
{
	size_t n = 0;
	while (n < NAME_MAX_READ) {
		unsigned char c = p[n];
		if (c < 0x20 || c > 0x7e)
			break;
		n++;
		if (n >= 4 && p[n - 4] == '.' &&
		    (p[n - 3] | 0x20) == 'w' && (p[n - 2] | 0x20) == 'a' && (p[n - 1] | 0x20) == 'v')
			break;
	}
	return n;
}

/*
 * Sound.cs declares two arguments (byte[] name, int flags); Windows' own PlaySound has three
 * (pszSound, hmod, fdwSound), but this stand-in only has to match the managed declaration.
 */
__attribute__((visibility("default")))
int PlaySound(const unsigned char *name, int flags)
{
	const char *path = getenv("BELBEVO_SOUND_LOG");
	FILE *f = NULL;
	int len = 0;

	if (name != NULL)
		len = (int)name_length(name);

	pthread_mutex_lock(&log_lock);
	if (path != NULL && path[0] != '\0')
		f = fopen(path, "a");
	if (f != NULL) {
		if (name != NULL)
			fprintf(f, "PlaySound %.*s 0x%x\n", len, (const char *)name, (unsigned)flags);
		else
			fprintf(f, "PlaySound (null) 0x%x\n", (unsigned)flags);
		fflush(f);
		fclose(f);
	} else {
		if (name != NULL)
			fprintf(stderr, "PlaySound %.*s 0x%x\n", len, (const char *)name, (unsigned)flags);
		else
			fprintf(stderr, "PlaySound (null) 0x%x\n", (unsigned)flags);
		fflush(stderr);
	}
	pthread_mutex_unlock(&log_lock);
	return 1;
}
