/* Stand-in for Windows' kernel32 SetDllDirectory, which Mono does not have.
   The program's App.config maps kernel32.dll to this library; the call reports success. */
int SetDllDirectory(const char *path)
{
    (void)path;
    return 1;
}
