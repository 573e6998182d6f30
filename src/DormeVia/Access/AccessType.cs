/*
 * Three access levels; the tests show a door stepping through them in this order, wrapping from
 * the last back to the first.
 */
namespace DormeVia.Access;

internal enum AccessType
{
	Everyone,
	OwnerOnly,
	WardAccess
}
