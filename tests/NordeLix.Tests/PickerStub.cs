using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;

namespace NordeLix.Tests;

// Test double for the system file pickers: each picker answers with the path the test sets.
// Avalonia's storage interfaces can't be implemented in code, so they are proxied. TestApp
// registers it; App.TopLevel must be pointed at a window for the app's code to reach it.
public class PickerStub : DispatchProxy, IStorageProviderFactory
{
    public static string NextPath { get; set; }

    private Func<string, object[], object> _handler;

    public IStorageProvider CreateProvider(TopLevel topLevel) => Proxy<IStorageProvider>((name, args) => name switch
    {
        "get_CanOpen" or "get_CanSave" or "get_CanPickFolder" => true,
        "SaveFilePickerAsync" => Task.FromResult(NextPath == null ? null : File(NextPath)),
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(NextPath == null ? [] : [File(NextPath)]),
        "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>(NextPath == null ? [] : [Folder(NextPath)]),
        _ => throw new NotSupportedException(name)
    });

    private static IStorageFile File(string path) => Proxy<IStorageFile>((name, args) => name switch
    {
        "OpenWriteAsync" => Task.FromResult<Stream>(System.IO.File.Create(path)),
        "OpenReadAsync" => Task.FromResult<Stream>(System.IO.File.OpenRead(path)),
        _ => Item(path, name)
    });

    private static IStorageFolder Folder(string path) => Proxy<IStorageFolder>((name, args) => Item(path, name));

    private static object Item(string path, string name) => name switch
    {
        "get_Name" => Path.GetFileName(path),
        "get_Path" => new Uri(Path.GetFullPath(path)),
        "get_CanBookmark" => false,
        "Dispose" => null,
        _ => throw new NotSupportedException(name)
    };

    private static T Proxy<T>(Func<string, object[], object> handler)
    {
        var proxy = Create<T, PickerStub>();
        ((PickerStub)(object)proxy)._handler = handler;
        return proxy;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args) => _handler(targetMethod.Name, args);
}
