/*
 * Names the six JSON value kinds: object, array, string, number, boolean and null.
 */
using System;

namespace SchiesssportManagerW
{
    internal enum SmxJsonKind
    {
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }
}
