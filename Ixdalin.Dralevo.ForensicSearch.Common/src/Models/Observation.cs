using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// `Observation` ist eventuell ein gemeinsames Feld dafür, dass Ergebnisse anderer Typen (z.B. Metadaten oder Bilder) zu Vorfällen / Ereignissen besser referenziert werden.
/// </summary>
public record Observation
(
    int DatabaseId,
    Guid Camera,
    DateTime Start,
    DateTime End,
    Category Category,
    BoundingBox BoundingBox,
    ICollection<Point> Trajectory,
    IDictionary<string, string> Attributes,
    ICollection<byte> ObjectImage,
    DateTime? ObjectImageTimestamp
);
