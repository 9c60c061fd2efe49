// Stand-in for Managed DirectX: the files name these namespaces only in using directives, so they
// are declared empty here.
namespace Microsoft.DirectX.DirectInput {}
namespace Microsoft.DirectX.DirectSound {}
namespace Microsoft.DirectX.AudioVideoPlayback {}
