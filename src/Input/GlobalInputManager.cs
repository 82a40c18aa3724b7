/*
 * Global mouse controls through a low-level mouse hook. With Ctrl and Alt held, a left press asks
 * to attach the frame, a right press to detach it, a middle press to start or stop recording and
 * the wheel to zoom. Every message is passed on; the events are posted to the thread that called
 * Start, so handlers run after the hook has returned and never stall the system's mouse.
 */
using System.Runtime.InteropServices;
using sixScreenRec.App.Overlay;

namespace sixScreenRec.App.Input;

public sealed class GlobalInputManager
{
    /// <summary>
    /// Kept in a field: the hook only holds a native pointer, so the GC must not collect it.
    /// </summary>
    private readonly Win32.LowLevelMouseProc _hookProc;
    private IntPtr _hook;
    private SynchronizationContext? _context;

    public event EventHandler? SoftAttachRequested;
    public event EventHandler? DetachRequested;
    public event EventHandler? RecordToggleRequested;
    public event EventHandler<float>? ZoomRequested;

    public GlobalInputManager() => _hookProc = HookCallback;

    /// <summary>
    /// Runs on the UI thread: a low-level hook is called through the installing thread's message
    /// loop, which the dispatcher pumps.
    /// </summary>
    public void Start()
    {
        _context = SynchronizationContext.Current;
        _hook = Win32.SetWindowsHookEx(Win32.WH_MOUSE_LL, _hookProc, Win32.GetModuleHandle(null), 0);
    }

    public void Stop()
    {
        Win32.UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
    }

    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // A negative short means the key's high bit (held) is set.
        if (nCode >= 0 && Classify(wParam) is { } action &&
            Win32.GetAsyncKeyState(Win32.VK_CONTROL) < 0 && Win32.GetAsyncKeyState(Win32.VK_MENU) < 0)
        {
            switch (action)
            {
                case MouseHookAction.MiddleDown:
                    Post(() => RecordToggleRequested?.Invoke(this, EventArgs.Empty));
                    break;
                case MouseHookAction.LeftDown:
                    Post(() => SoftAttachRequested?.Invoke(this, EventArgs.Empty));
                    break;
                case MouseHookAction.RightDown:
                    Post(() => DetachRequested?.Invoke(this, EventArgs.Empty));
                    break;
                case MouseHookAction.Wheel:
                    // One notch is 120; forward is positive.
                    var notches = (short)(Marshal.PtrToStructure<Win32.MSLLHOOKSTRUCT>(lParam).mouseData >> 16) / 120f;
                    Post(() => ZoomRequested?.Invoke(this, 0.1f * notches));
                    break;
            }
        }

        return Win32.CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    private void Post(Action raise) => _context?.Post(_ => raise(), null);

    private static MouseHookAction? Classify(IntPtr wParam) => (int)wParam switch
    {
        Win32.WM_LBUTTONDOWN => MouseHookAction.LeftDown,
        Win32.WM_LBUTTONUP => MouseHookAction.LeftUp,
        Win32.WM_RBUTTONDOWN => MouseHookAction.RightDown,
        Win32.WM_RBUTTONUP => MouseHookAction.RightUp,
        Win32.WM_MBUTTONDOWN => MouseHookAction.MiddleDown,
        Win32.WM_MBUTTONUP => MouseHookAction.MiddleUp,
        Win32.WM_MOUSEWHEEL => MouseHookAction.Wheel,
        _ => null
    };
}
