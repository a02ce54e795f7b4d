/*
 * Ties one numbered detected object to its box and timestamp.
 */
using System;

namespace Ixdalin.Dralevo.FssClient;

public record DetectionObject(uint ObjectId, BoundingBox BoundingBox, DateTime TimeStamp);
