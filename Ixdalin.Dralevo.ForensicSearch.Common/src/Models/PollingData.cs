/*
 * Holds one polling result: a nullable Progress value and an IvaEvents list that starts empty.
 */
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

public class PollingData
{
    public double? Progress
    {
        get;
        set;
    }

    public IList<IvaEvent> IvaEvents { get; init; } = [];
}
