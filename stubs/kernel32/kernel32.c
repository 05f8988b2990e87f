/* Stands in for AttachConsole of Windows' kernel32.dll, for the console programs (PdfToBitmap,
   BitmapToDeepZoom) run under Mono, which maps kernel32.dll here through the programs' config
   (dllmap). There is no Windows console to attach to: the program's output already goes to the
   terminal or pipe it was started with, so attaching succeeds as is.
   Build: gcc -shared -fPIC -o stubs/kernel32/libkernel32.so stubs/kernel32/kernel32.c */
int AttachConsole(int dwProcessId)
{
    (void)dwProcessId;
    return 1;
}
