/*
 * Attributes that attach string metadata to design part classes: a view name for screen, asset and
 * collection parts, and container, domain and external asset names. The view attributes share an
 * abstract base, so a reader can find View through one type. Each class-level attribute here is
 * non-inherited and single-use; the native converter attribute, carrying a method name, keeps the
 * defaults instead.
 */
using System;
namespace SellaNex.Composer.Extensibility.Attributes
{

    public abstract class DesignPartViewDefinitionAttribute : Attribute
    {
        public string View { get; set; }
    }

    /// <summary>
    /// Inherited is false, so a subclass of the marked class does not carry this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DesignPartScreenViewDefinitionAttribute : DesignPartViewDefinitionAttribute
    {

    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DesignPartAssetViewDefinitionAttribute : DesignPartViewDefinitionAttribute
    {

    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DesignPartCollectionViewDefinitionAttribute : DesignPartViewDefinitionAttribute
    {

    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DesignPartContainerDefinitionAttribute : Attribute
    {
        public string Container { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DesignPartDomainDefinitionAttribute : Attribute
    {
        public string Domain { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DesignPartExternalAssetDefinitionAttribute : Attribute
    {
        public string ExternalAsset { get; set; }
    }

    /// <summary>
    /// No AttributeUsage, so the defaults apply: any target, inherited, and one per target.
    /// </summary>
    public class DesignNativeConverterDefinitionAttribute : Attribute
    {
        public string MethodName { get; set; }
    }
}
