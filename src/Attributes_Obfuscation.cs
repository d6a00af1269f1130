using System;
using System.Linq;

public class ObfuscatorAttribute : Attribute
{
    public string Comment;
    public string RegEx;
    public string Wild;

    public static string ReplaceNestedSeparator(string name)
    {
        // Nested type names use '+' in reflection, and this turns them into '/'. For example,
        // "Outer+Inner" becomes "Outer/Inner".
        return name.Replace('+', '/');
    }

    public override string ToString()
    {
        var name = GetType().Name;
        return name.Substring(0, name.Length - ("Attribute").Length);
    }

    public string ToPattern(string classRegex)
    {
        // Precedence is RegEx first, anchored with "^", then Wild, then the supplied class
        // pattern.
        return string.IsNullOrEmpty(RegEx) ? (string.IsNullOrEmpty(Wild) ? classRegex : Wild) : "^" + RegEx;
    }

    public static string ScopeName(Client.ej scope)
    {
        switch (scope)
        {
            case Client.ej.PRIVATE:
                return "private";
            case Client.ej.PROTECTED:
                return "protected";
            case Client.ej.PUBLIC:
                return "public";
            case Client.ej.ALL:
                return "*";
            // An unknown scope is treated the same as ALL.
            default:
                return "*";
        }
    }
}

/// <summary>
/// If applied inside a class to methods, fields or/and properties, it'll skip them from obfuscation.
/// If the type is applied, it'll skip all methods and properties in it.
/// </summary>
public class ObfuscatorSkipTypeAttribute : ObfuscatorAttribute
{
    public bool Derivates;
    /// <summary>
    /// By default fields and properties are skipped but methods and derived types are not.
    /// </summary>
    public bool Fields = true;
    public bool Methods;
    public bool Properties = true;
}

/// <summary>
/// If applied inside a class to methods, fields or/and properties, it'll skip them from obfuscation.
/// If the type is applied, it'll skip all methods and properties in it.
/// </summary>
public class ObfuscatorSkipTypeNameAttribute : ObfuscatorSkipTypeAttribute
{
    public ObfuscatorSkipTypeNameAttribute()
    {
        // This variant keeps only the type name by turning off the field and property defaults.
        Fields = false;
        Properties = false;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipMonoBehaviourAttribute : ObfuscatorAttribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipXmlTypeAttribute : ObfuscatorAttribute
{
}

public class ObfuscatorSkipMonoWarningAttribute : ObfuscatorAttribute
{
    public bool Derivates;
}

public class ObfuscatorSkipAttributeWarningAttribute : ObfuscatorAttribute
{
    public bool Derivates;
}

public class ObfuscatorSkipXmlEntriesWarningAttribute : ObfuscatorAttribute
{
    public bool Derivates;
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipNamespaceAttribute : ObfuscatorAttribute
{
    public bool Recursively;
}

public class ObfuscatorSkipInsideClassAttribute : ObfuscatorAttribute
{
    /// <summary>
    /// The default scope is PUBLIC, so private and protected members are not covered unless Scope
    /// is set.
    /// </summary>
    public Client.ej Scope = Client.ej.PUBLIC;
}

[AttributeUsage(AttributeTargets.Field)]
public class ObfuscatorSkipFieldAttribute : ObfuscatorSkipInsideClassAttribute
{
}

[AttributeUsage(AttributeTargets.Property)]
public class ObfuscatorSkipPropertyAttribute : ObfuscatorSkipInsideClassAttribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public class ObfuscatorSkipMethodAttribute : ObfuscatorSkipInsideClassAttribute
{
}

/// <summary>
/// AllowMultiple lets one class carry several of these with different scopes or patterns.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipFieldsAttribute : ObfuscatorSkipFieldAttribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipPropertiesAttribute : ObfuscatorSkipPropertyAttribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipMethodsAttribute : ObfuscatorSkipMethodAttribute
{
}
