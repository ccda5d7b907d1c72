/*
 * Declares the field kinds that SortState switches on, with Unknown as the zero default, and two
 * storage event delegate types.
 */
using System;

namespace beltatra.Stg
{
    public enum FieldType
    {
        Unknown = 0,
        String,
        Int,
        Summa,
        Date,
        Time,
        ED,
        State,
        Source,
        Control,
        User
    }

    public delegate void insertEventHandler();

    public delegate void notifyEventHandler(object sender, NotifyEventArgs eventArgs);
}
