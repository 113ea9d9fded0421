using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace BRIVINO.Catastro.Formulario
{
    /// <summary>
    /// Resolves serialized types by simple assembly name against assemblies already loaded,
    /// ignoring version and key.
    /// </summary>
    class DomainBinder : SerializationBinder
    {
        public DomainBinder() { }

        public override Type BindToType(string assemblyName, string typeName)
        {
            string temp = assemblyName.Split(',')[0];
            Assembly[] allManagedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            for (int i = 0; i < allManagedAssemblies.Length; i++)
            {
                if (temp == allManagedAssemblies[i].FullName.Split(',')[0])
                {
                    return allManagedAssemblies[i].GetType(typeName);
                }
            }

            // Returning null makes the formatter fail when no loaded assembly matches the name.
            return null; //will throw
        }
    }
}
