using System;

namespace PerkRingCore;

/// <summary>
/// Holds relevant information for a particular type of <see cref="IRefTableObject"/>.
/// </summary>
internal record RefTableTemplate
{
    /// <summary>
    /// The method that creates a new <see cref="IRefTableObject"/>. Requires Type to be set.
    /// </summary>
    public Func<IRefTableObject> Constructor { get; set; }

    /// <summary>
    /// The name of the root element in a RefTable file.
    /// </summary>
    public string RootElementName { get; set; }

    /// <summary>
    /// The type of <see cref="IRefTableObject"/> that this <see cref="RefTableTemplate"/> is for.
    /// </summary>
    public Type Type { get; set; }
}
