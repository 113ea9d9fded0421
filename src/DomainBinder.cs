using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace BRIVINO.Catastro.Formulario
{
    /// <summary>
    /// Resolves serialized types by simple assembly name against assemblies already loaded,
    /// ignoring version and key. Only the types a property record is made of are bound: this
    /// assembly's own, the framework's simple values and the collections that hold them.
    /// </summary>
    class DomainBinder : SerializationBinder
    {
        private static readonly Type[] Marco = { typeof(string), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>),
            EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition(), EqualityComparer<DayOfWeek>.Default.GetType().GetGenericTypeDefinition() };

        public DomainBinder() { }

        public override Type BindToType(string assemblyName, string typeName)
        {
            string temp = assemblyName.Split(',')[0];
            Assembly[] allManagedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            for (int i = 0; i < allManagedAssemblies.Length; i++)
            {
                if (temp == allManagedAssemblies[i].FullName.Split(',')[0])
                {
                    Type tipo = allManagedAssemblies[i].GetType(typeName);
                    if (tipo != null && Permitido(tipo))
                        return tipo;
                    break;
                }
            }

            // A null answer would let the formatter load the type itself, so any other type fails here.
            throw new SerializationException("El tipo '" + typeName + "' no forma parte de un registro de predio.");
        }

        private static bool Permitido(Type tipo)
        {
            if (tipo.IsArray)
                return Permitido(tipo.GetElementType());
            if (tipo.IsGenericType && !tipo.IsGenericTypeDefinition)
                return Permitido(tipo.GetGenericTypeDefinition()) && tipo.GetGenericArguments().All(Permitido);
            return tipo.Assembly == typeof(DomainBinder).Assembly || tipo.IsPrimitive || Array.IndexOf(Marco, tipo) >= 0;
        }
    }
}
