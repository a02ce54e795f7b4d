namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Entry which represents a saved configaration (item in combobox)
/// </summary>
/// <param name="Icon">Icon</param>
/// <param name="Config">Underlying saved config</param>
public record ConfigEntry(string Icon, CameraAndConfig Config) : WhatEntryBase;
