/*
 * Holds a fixed name and type pair whose equality and hash code depend only on those two strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public class RuleViewModel : ObservableObject
{
    public string Name { get; }
    public string Type { get; }

    public RuleViewModel(string name, string type)
    {
        Name = name;
        Type = type;
    }

    /// <summary>
    /// Compares both strings ordinally; a null argument or any object that is not a RuleViewModel
    /// yields false.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is RuleViewModel rule &&
               Name == rule.Name &&
               Type == rule.Type;
    }

    /// <summary>
    /// Folds each string's hash into a running value, so instances that are Equal get the same
    /// hash; a null string adds zero.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -243844509;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Type);
        return hashCode;
    }
}
