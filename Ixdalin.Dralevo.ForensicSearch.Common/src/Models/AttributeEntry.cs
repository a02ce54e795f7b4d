namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Entry which represents a single IVA attribute value (item in combobox)
/// </summary>
/// <param name="Icon">Icon</param>
/// <param name="Attribute">Attribute</param>
/// <param name="AttributeString">String which represents attribute</param>
public record AttributeEntry(string Icon, AttributeValue Attribute, string AttributeString) : WhatEntryBase;
