// Stand-in for the Java runtime as Xamarin.Android binds it (Java.Lang, Java.Lang.Reflect,
// Java.Interop): objects, classes loaded by name, constructors and the exceptions the app catches.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    /// <summary>
    /// A Java string, as EvaluateJavascript hands its result.
    /// </summary>
    public class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public class Class : Object
    {
        internal readonly Type Type;

        Class(Type type)
        {
            Type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Constructor GetConstructor(params Class[] parameterTypes)
        {
            var constructor = Type.GetConstructor(Array.ConvertAll(parameterTypes, p => p.Type));
            if (constructor == null)
            {
                throw new NoSuchMethodException();
            }
            return new Reflect.Constructor(constructor);
        }
    }

    /// <summary>
    /// Loads the classes the device knows by their Java names.
    /// </summary>
    public class ClassLoader : Object
    {
        internal static readonly Dictionary<string, Type> Known = new Dictionary<string, Type>
        {
            ["androidx.appcompat.view.menu.ActionMenuItemView"] = typeof(AndroidX.AppCompat.View.Menu.ActionMenuItemView)
        };

        /// <summary>
        /// Only the names in Known load; any other throws ClassNotFoundException, where Android can
        /// load every class the app and system hold.
        /// </summary>
        public Class LoadClass(string name)
        {
            if (!Known.TryGetValue(name, out var type))
            {
                throw new ClassNotFoundException();
            }
            return Class.FromType(type);
        }
    }

    public class Throwable : System.Exception
    {
    }

    public class Exception : Throwable
    {
    }

    public class RuntimeException : Exception
    {
    }

    public class ClassNotFoundException : Exception
    {
    }

    public class NoSuchMethodException : Exception
    {
    }

    public class SecurityException : RuntimeException
    {
    }

    public class IllegalArgumentException : RuntimeException
    {
    }

    public class InstantiationException : Exception
    {
    }

    public class IllegalAccessException : Exception
    {
    }

    public class ClassCastException : RuntimeException
    {
    }
}

namespace Java.Lang.Reflect
{
    public class Constructor : Java.Lang.Object
    {
        readonly System.Reflection.ConstructorInfo constructor;

        internal Constructor(System.Reflection.ConstructorInfo constructor)
        {
            this.constructor = constructor;
        }

        public Java.Lang.Object NewInstance(params Java.Lang.Object[] args)
        {
            try
            {
                // Only an exception thrown inside the constructor becomes
                // InvocationTargetException, and its cause is not kept. A wrong argument count or
                // type surfaces as a .NET exception, where Java throws IllegalArgumentException.
                return (Java.Lang.Object)constructor.Invoke(args);
            }
            catch (System.Reflection.TargetInvocationException)
            {
                throw new InvocationTargetException();
            }
        }
    }

    public class InvocationTargetException : Java.Lang.Exception
    {
    }
}

namespace Java.Interop
{
    /// <summary>
    /// Exposes a method to Java, and so to a web page's JavaScript interface, under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
