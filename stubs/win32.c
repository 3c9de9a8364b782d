/* Stand-in for Windows' User32, Kernel32 and PowrProf: logs each call to win32.log. */
#include <stdio.h>

static unsigned state;

static void log_call(const char *name, unsigned value)
{
    FILE *log = fopen("win32.log", "a");
    fprintf(log, "%s %x\n", name, value);
    fclose(log);
}

void *RegisterPowerSettingNotification(void *recipient, unsigned *guid) { log_call(__func__, *guid); return (void *)1; }
int UnregisterPowerSettingNotification(void *handle) { log_call(__func__, (size_t)handle); return 1; }
unsigned SetThreadExecutionState(unsigned flags) { unsigned previous = state; log_call(__func__, state = flags); return previous; }
unsigned PowerSetActiveScheme(void *root, unsigned *guid) { log_call(__func__, *guid); return 0; }
