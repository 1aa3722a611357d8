/*
 * Loads plugin assemblies from files, caches each one's static exec method under an alias, and
 * calls the plugin's static init with the main form; exec for an alias works only after loadPlug
 * has registered it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

namespace Planar
{
    public class Plugs 
    {
        MainForm main;

        Dictionary<string, Type> types;
        Dictionary<string, MethodInfo> execMIs;
        public Plugs(MainForm mainN)
        {
            types = new Dictionary<string, Type>();
            execMIs = new Dictionary<string, System.Reflection.MethodInfo>();
            main = mainN;
        }

        public void loadPlug(string filename, string alias)
        {
           Assembly asm = Assembly.LoadFrom(filename);

           // The type must share the alias as namespace and name, e.g. alias "Foo" looks up
           // "Foo.Foo".
           Type t = asm.GetType(alias+"."+alias);
           types[alias] = t;

           MethodInfo execMI = t.GetMethod("exec");
           // Loading an alias again replaces its cached entries.
           execMIs[alias] = execMI;

           MethodInfo mi = t.GetMethod("init");
           // The null target works only for static methods.
           mi.Invoke(null, new object[] { main });
        }

        public void exec(string PlugName, string str)
        {
            // An alias never loaded throws KeyNotFoundException here.
            MethodInfo execMI = execMIs[PlugName];
            execMI.Invoke(null, new object[] { str });
        }
       
    }
}
