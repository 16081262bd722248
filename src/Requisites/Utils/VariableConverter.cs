using System;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Serialization;
using Briraria.Platform.PrintService.Localization;

namespace Briraria.Platform.PrintService.Requisites.Utils
{
    public class VariableConverter : DefaultJsonConverter<Variable>
    {
        public override string[] TypeMemberNames => new [] { nameof(Variable.Type), nameof(Variable.IsArray), nameof(Variable.IsRequisite) };

        protected override Type DefineTypeFromMember(string propName, params object[] typeMemberValues)
        {
            // The values come in the order given by TypeMemberNames: Type, IsArray, IsRequisite.
            var type = (PropertyType?)typeMemberValues[0];
            var isArray = (bool)typeMemberValues[1];
            var isRequisite = (bool)typeMemberValues[2];
            
            // A requisite's own value is its data path, and a requisite with no type defaults to
            // String. A non-requisite with no type throws.
            var res = isRequisite && (type == null || propName == nameof(Variable.Value)) ? PropertyType.String : type ?? throw new InvalidOperationException(Errors.VariableTypeCantBeNull);
            // A requisite's own value (the path) is never an array, but its DefaultValue keeps the
            // declared IsArray.
            isArray = propName == nameof(Variable.DefaultValue) ? isArray : !isRequisite & isArray;
            return GetPropertyType(res, isArray);
        }
    }
}
