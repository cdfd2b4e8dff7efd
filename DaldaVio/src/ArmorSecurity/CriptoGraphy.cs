/*
 * Exposes SSTCryptographer under this namespace and adds no members of its own.
 */
using DaldaVio;

namespace ArmorSecurity
{
    public class CriptoGraphy : SSTCryptographer
    {
    }
}
