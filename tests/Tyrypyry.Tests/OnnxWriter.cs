/*
 * Writes small ONNX models for tests: a ModelProto with one graph of nodes, initializers,
 * typed inputs and outputs and one opset, encoded as protobuf by hand (no ONNX package needed).
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Tyrypyry.Tests;

public static class OnnxWriter
{
    /// <summary>TensorProto.DataType codes.</summary>
    public const int Float = 1, Int32 = 6, Int64 = 7;

    /// <summary>One node; an attribute value is a long/int, float, long[], float[], string or Tensor.</summary>
    public sealed record Node(string Op, string[] Inputs, string[] Outputs, params (string Name, object Value)[] Attrs);

    /// <summary>A constant tensor (initializer or attribute) with little-endian raw data.</summary>
    public sealed record Tensor(string Name, int Type, long[] Dims, byte[] Raw)
    {
        public static Tensor Of(string name, long[] dims, params float[] data) =>
            new(name, Float, dims, MemoryMarshal.AsBytes<float>(data).ToArray());
        public static Tensor Of(string name, long[] dims, params long[] data) =>
            new(name, Int64, dims, MemoryMarshal.AsBytes<long>(data).ToArray());
    }

    /// <summary>A graph input or output; each dim is a number ("1") or a symbolic name ("n").</summary>
    public sealed record Value(string Name, int Type, params string[] Dims);

    public static byte[] Model(Node[] nodes, Value[] inputs, Value[] outputs, Tensor[]? initializers = null, int opset = 17)
    {
        var g = new Pb();
        foreach (var n in nodes) g.Msg(1, NodeProto(n));
        g.Str(2, "test");
        foreach (var t in initializers ?? []) g.Msg(5, TensorProto(t));
        foreach (var v in inputs) g.Msg(11, ValueProto(v));
        foreach (var v in outputs) g.Msg(12, ValueProto(v));
        return new Pb().Int(1, 8).Msg(7, g).Msg(8, new Pb().Int(2, opset)).ToArray();
    }

    private static Pb NodeProto(Node n)
    {
        var p = new Pb();
        foreach (var i in n.Inputs) p.Str(1, i);
        foreach (var o in n.Outputs) p.Str(2, o);
        p.Str(4, n.Op);
        foreach (var (name, value) in n.Attrs)
        {
            var a = new Pb().Str(1, name);
            switch (value)
            {
                case float f: a.F32(2, f).Int(20, 1); break;
                case int or long: a.Int(3, Convert.ToInt64(value)).Int(20, 2); break;
                case string s: a.Str(4, s).Int(20, 3); break;
                case Tensor t: a.Msg(5, TensorProto(t)).Int(20, 4); break;
                case float[] fs: foreach (var f in fs) a.F32(7, f); a.Int(20, 6); break;
                case long[] ls: foreach (var l in ls) a.Int(8, l); a.Int(20, 7); break;
                default: throw new ArgumentException($"attribute {name}: {value.GetType()}");
            }
            p.Msg(5, a);
        }
        return p;
    }

    private static Pb TensorProto(Tensor t)
    {
        var p = new Pb();
        foreach (var d in t.Dims) p.Int(1, d);
        return p.Int(2, t.Type).Str(8, t.Name).Bytes(9, t.Raw);
    }

    private static Pb ValueProto(Value v)
    {
        var shape = new Pb();
        foreach (var d in v.Dims)
            shape.Msg(1, long.TryParse(d, out var n) ? new Pb().Int(1, n) : new Pb().Str(2, d));
        return new Pb().Str(1, v.Name).Msg(2, new Pb().Msg(1, new Pb().Int(1, v.Type).Msg(2, shape)));
    }

    /// <summary>Protobuf wire format: varints, length-delimited fields and fixed32 floats.</summary>
    private sealed class Pb
    {
        private readonly MemoryStream _s = new();

        private void Varint(ulong v)
        {
            for (; v >= 0x80; v >>= 7) _s.WriteByte((byte)(v | 0x80));
            _s.WriteByte((byte)v);
        }

        public Pb Int(int field, long v) { Varint((ulong)field << 3); Varint((ulong)v); return this; }
        public Pb F32(int field, float v) { Varint((ulong)field << 3 | 5); _s.Write(BitConverter.GetBytes(v)); return this; }
        public Pb Bytes(int field, byte[] b) { Varint((ulong)field << 3 | 2); Varint((ulong)b.Length); _s.Write(b); return this; }
        public Pb Str(int field, string s) => Bytes(field, Encoding.UTF8.GetBytes(s));
        public Pb Msg(int field, Pb m) => Bytes(field, m.ToArray());
        public byte[] ToArray() => _s.ToArray();
    }
}
