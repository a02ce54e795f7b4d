using System.Buffers.Binary;
using System.Text;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata;

/// <summary>
/// One recorded frame of a camera's VCD metadata stream: the objects detected in it and the VCA
/// configuration it carries. The frame is a sequence of tags, each a 4-byte big-endian header (type
/// in bits 31..16, payload length in bits 11..0) and its payload; all numbers are big-endian.
/// Tag 1 is an object, tag 2 a piece of the VCA configuration; other tags are skipped.
/// </summary>
public sealed class VcdFrame
{
    public const ushort ObjectTag = 1;
    public const ushort ConfigurationTag = 2;

    private VcdFrame(IReadOnlyList<VcdObject> objects, byte[] configuration)
    {
        this.Objects = objects;
        this.Configuration = configuration;
    }

    /// <summary>The objects of the frame, in the order of their tags.</summary>
    public IReadOnlyList<VcdObject> Objects { get; }

    /// <summary>The configuration chunks of the frame joined in order; empty when it carries none.</summary>
    public byte[] Configuration { get; }

    /// <summary>Reads a frame.</summary>
    /// <exception cref="InvalidDataException">A tag or an object runs past the end of the data.</exception>
    public static VcdFrame Parse(ReadOnlySpan<byte> data)
    {
        var objects = new List<VcdObject>();
        var configuration = new List<byte>();
        while (data.Length > 0)
        {
            if (data.Length < 4)
            {
                throw new InvalidDataException($"{data.Length} bytes left, too few for a tag header");
            }

            var header = BinaryPrimitives.ReadUInt32BigEndian(data);
            var type = (ushort)(header >> 16);
            var length = (int)(header & 0xFFF);
            if (data.Length < 4 + length)
            {
                throw new InvalidDataException($"Tag {type} needs {length} bytes, {data.Length - 4} are left");
            }

            var payload = data.Slice(4, length);
            if (type == ObjectTag)
            {
                objects.Add(ParseObject(payload));
            }
            else if (type == ConfigurationTag)
            {
                configuration.AddRange(payload);
            }

            data = data[(4 + length)..];
        }

        return new VcdFrame(objects, configuration.ToArray());
    }

    /// <summary>
    /// uint32 id, byte category, 4 floats box (left, top, width, height), byte n and n points (x, y),
    /// then UTF-8 "key=value" lines separated by '\n'.
    /// </summary>
    private static VcdObject ParseObject(ReadOnlySpan<byte> payload)
    {
        const int FixedLength = 4 + 1 + 4 * 4 + 1;
        if (payload.Length < FixedLength)
        {
            throw new InvalidDataException($"An object needs at least {FixedLength} bytes, its tag has {payload.Length}");
        }

        var id = BinaryPrimitives.ReadUInt32BigEndian(payload);
        var category = (Category)payload[4];
        var box = new BoundingBox(
            BinaryPrimitives.ReadSingleBigEndian(payload[5..]),
            BinaryPrimitives.ReadSingleBigEndian(payload[9..]),
            BinaryPrimitives.ReadSingleBigEndian(payload[13..]),
            BinaryPrimitives.ReadSingleBigEndian(payload[17..]));
        int count = payload[21];
        var rest = payload[FixedLength..];
        if (rest.Length < count * 8)
        {
            throw new InvalidDataException($"Object {id} has {count} trajectory points but {rest.Length} bytes for them");
        }

        var trajectory = new Point[count];
        for (var i = 0; i < count; i++)
        {
            trajectory[i] = new Point(
                BinaryPrimitives.ReadSingleBigEndian(rest[(i * 8)..]),
                BinaryPrimitives.ReadSingleBigEndian(rest[(i * 8 + 4)..]));
        }

        var attributes = new List<AttributeValue>();
        foreach (var line in Encoding.UTF8.GetString(rest[(count * 8)..]).Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            // A line without '=' is no attribute and is skipped.
            var separator = line.IndexOf('=', StringComparison.Ordinal);
            if (separator > 0)
            {
                attributes.Add(new AttributeValue(line[..separator], line[(separator + 1)..]));
            }
        }

        return new VcdObject(id, category, box, trajectory, attributes);
    }
}

/// <summary>One object of a VCD frame.</summary>
/// <param name="Id">The object's id, the same in every frame the object is seen in.</param>
/// <param name="Category">The object's category.</param>
/// <param name="BoundingBox">The box around the object, normalised to 0..1.</param>
/// <param name="Trajectory">The trajectory points the frame carries for the object, normalised.</param>
/// <param name="Attributes">The object's attributes, in the order of the frame's text.</param>
public sealed record VcdObject(
    uint Id,
    Category Category,
    BoundingBox BoundingBox,
    IReadOnlyList<Point> Trajectory,
    IReadOnlyList<AttributeValue> Attributes);
