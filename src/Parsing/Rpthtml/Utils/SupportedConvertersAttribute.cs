using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils
{
    /// <summary>
    /// Атрибут указывающий какие конвертеры поддерживает драйвер печати
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SupportedConvertersAttribute : Attribute
    {
        /// <summary>
        /// Указывает какие конвертеры поддерживает драйвер печати
        /// </summary>
        public string[] ConvertersIds { get; }

        /// <summary>
        /// Указывает какие конвертеры поддерживает драйвер печати
        /// </summary>
        /// <param name="convertersIds">Идентификаторы конвертеров</param>
        public SupportedConvertersAttribute(params string[] convertersIds)
        {
            // Stored as passed. Having no ids gives an empty array, and the array is not copied.
            ConvertersIds = convertersIds;
        }
    }
}
