/*
 * Stand-in for the few Windows user32 calls that EventSender makes. There are no windows to send
 * to, so each call prints what it is sent to standard error. RegisterWindowMessage gives the same
 * id, from 0xC000 on, for the same name within this process.
 */
#include <stdio.h>
#include <string.h>

static char names[64][128];
static int count;

unsigned int RegisterWindowMessage(const char *name)
{
	int i;
	for (i = 0; i < count; i++)
		if (strcmp(names[i], name) == 0) return 0xC000 + i;
	if (count == 64) return 0;
	strncpy(names[count], name, 127);
	fprintf(stderr, "user32: RegisterWindowMessage(%s) = 0x%X\n", name, 0xC000 + count);
	return 0xC000 + count++;
}

int BroadcastSystemMessage(unsigned int flags, unsigned int *recipients, unsigned int message, void *wParam, void *lParam)
{
	fprintf(stderr, "user32: BroadcastSystemMessage(flags 0x%X, recipients 0x%X, message 0x%X)\n", flags, *recipients, message);
	return 1;
}

typedef struct { void *dwData; int cbData; const char *lpData; } COPYDATASTRUCT;

int SendMessage(void *hwnd, int message, int wParam, COPYDATASTRUCT *data)
{
	fprintf(stderr, "user32: SendMessage(hwnd %p, message 0x%X, WM_COPYDATA %ld \"%.*s\")\n", hwnd, message, (long)data->dwData, data->cbData, data->lpData);
	return 0;
}
