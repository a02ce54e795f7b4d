namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Base for anything we can search for
/// </summary>
public abstract record WhatEntryBase;
