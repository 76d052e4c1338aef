/*
 * Finds a query formatter by the subject's exact runtime type and runs it. The dictionary holds
 * factories, so each Format call creates a new formatter. The given dictionary is kept by
 * reference, not copied. A subclass of a registered type finds no entry and Format throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace WeldeRia.MK.ECommerce.Generic.Formatters
{
    /// <summary>
    /// Formatery zapytań API według typu formatowanego obiektu
    /// </summary>
    public class FormattersCollection
    {
        private readonly IDictionary<Type, Func<IFormatter>> formatters;

        public FormattersCollection() : this(new Dictionary<Type, Func<IFormatter>>())
        {
        }

        public FormattersCollection(IDictionary<Type, Func<IFormatter>> formatters)
        {
            this.formatters = formatters;
        }

        public string Format(IUrlFormattable subject)
        {
            Func<IFormatter> create;
            if (!formatters.TryGetValue(subject.GetType(), out create))
                throw new NotSupportedException("Brak formatera dla " + subject.GetType().Name);
            return create().ToQuery(subject);
        }
    }
}
