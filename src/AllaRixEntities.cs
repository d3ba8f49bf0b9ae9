// Namespace named by a using directive in StartConsultCustomButton; it declares no type of its own.
namespace AllaRixEntities
{
}
