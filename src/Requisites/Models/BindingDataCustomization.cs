/*
 * Extends BindingData with the model type a customization applies to and the model type ids to
 * exclude; the one-argument constructor sets only the model type.
 */
namespace Briraria.Platform.PrintService.Requisites.Models
{
    public class BindingDataCustomization : BindingData
    {
        public string CustomizationForModelType { get; set; }

        /// <summary>Исключаемые объекты (модели интерфейсов и т.д.)</summary>
        public string[] ExcludeModelTypes { get; set; }

        public BindingDataCustomization()
        {
        }
        
        public BindingDataCustomization(string customizationForModelType)
        {
            CustomizationForModelType = customizationForModelType;
        }
    }
}
