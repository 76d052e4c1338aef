using System;

namespace WeldeRia.MK.ECommerce.Generic.Model
{
    /// <summary>
    /// Nazwa pola w API platformy, używana do sortowania i filtrowania
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OrderByAttribute : Attribute
    {
        public OrderByAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
