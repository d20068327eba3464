/*
 * Stand-in for MessageBeep from Windows' user32.dll, which Mono lacks: the speaker is a device.
 * Built as libuser32.so beside the assemblies, where Mono finds it for [DllImport("user32.dll")].
 * It rings the terminal bell (BEL on stderr) and returns nonzero, as MessageBeep does on success.
 */
#include <unistd.h>

int MessageBeep(int nSound)
{
	(void)nSound;
	return write(2, "\a", 1) == 1;
}
