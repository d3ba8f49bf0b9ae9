// Namespace named by a using directive in InterfaceManager; it declares no type of its own.
namespace GalraVo.Upload
{
}
