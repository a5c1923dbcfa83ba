/*
 * Declares Consts, a class with no members, in the PelteLor namespace.
 */
namespace PelteLor
{
    class Consts { }
}
