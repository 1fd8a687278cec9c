namespace Once.Tests.AI;

/// <summary>
/// Test data: writes tiny ONNX models (ModelProto, field numbers from onnx.proto) with a hand-rolled
/// protobuf encoder, so the detectors run real sessions without any model weights.
/// </summary>
static class TinyOnnx
{
    public const int Float = 1, Float16 = 10;

    sealed class Pb
    {
        readonly MemoryStream ms = new();
        void Raw(ulong v) { while (v >= 0x80) { ms.WriteByte((byte)(v | 0x80)); v >>= 7; } ms.WriteByte((byte)v); }
        public Pb Int(int field, long v) { Raw((ulong)(field << 3)); Raw((ulong)v); return this; }
        public Pb Bytes(int field, byte[] b) { Raw((ulong)(field << 3 | 2)); Raw((ulong)b.Length); ms.Write(b); return this; }
        public Pb Str(int field, string s) => Bytes(field, System.Text.Encoding.UTF8.GetBytes(s));
        public Pb Msg(int field, Pb m) => Bytes(field, m.ms.ToArray());
        public byte[] ToArray() => ms.ToArray();
    }

    /// <summary>A value info; a string dimension is symbolic (dim_param), an int is fixed.</summary>
    static Pb Value(string name, int elemType, params object[] dims)
    {
        var shape = new Pb();
        foreach (var d in dims)
            shape.Msg(1, d is string s ? new Pb().Str(2, s) : new Pb().Int(1, Convert.ToInt64(d)));
        return new Pb().Str(1, name).Msg(2, new Pb().Msg(1, new Pb().Int(1, elemType).Msg(2, shape)));
    }

    static Pb Tensor(int elemType, long[] dims, byte[] raw)
    {
        var t = new Pb();
        foreach (var d in dims) t.Int(1, d);
        return t.Int(2, elemType).Bytes(9, raw);
    }

    static Pb Node(string op, string[] inputs, string output, Pb? valueAttr = null)
    {
        var n = new Pb();
        foreach (var i in inputs) n.Str(1, i);
        n.Str(2, output).Str(4, op);
        if (valueAttr != null) n.Msg(5, new Pb().Str(1, "value").Msg(5, valueAttr).Int(20, 4));
        return n;
    }

    static byte[] Model(Pb[] nodes, Pb[] inputs, Pb[] outputs)
    {
        var g = new Pb();
        foreach (var n in nodes) g.Msg(1, n);
        g.Str(2, "tiny");
        foreach (var i in inputs) g.Msg(11, i);
        foreach (var o in outputs) g.Msg(12, o);
        return new Pb().Int(1, 8).Str(2, "Once.Tests").Msg(7, g).Msg(8, new Pb().Str(1, "").Int(2, 13)).ToArray();
    }

    static byte[] Raw(float[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();
    static byte[] RawHalf(float[] v) => v.SelectMany(f => BitConverter.GetBytes((Half)f)).ToArray();

    /// <summary>Segmentation: "image" [1,3,H,W] passed through unchanged, so output channel c is input channel c.</summary>
    public static byte[] Segmentation() => Model(
        [Node("Identity", ["image"], "mask")],
        [Value("image", Float, 1, 3, "H", "W")],
        [Value("mask", Float, 1, 3, "H", "W")]);

    /// <summary>Detector: "images" [1,3,H,W] in, fixed rows of (cx, cy, w, h, obj, conf) out.</summary>
    public static byte[] Detector(float[,] rows) => Model(
        [Node("Constant", [], "output0", Tensor(Float, [1, rows.GetLength(0), 6], Raw(rows.Cast<float>().ToArray())))],
        [Value("images", Float, 1, 3, "H", "W")],
        [Value("output0", Float, 1, rows.GetLength(0), 6)]);

    /// <summary>Keypoints: float16 input [1,3,h,w]; fixed float16 keypoints [1,n,2] (model pixels) and visibility [1,n].</summary>
    public static byte[] Keypoints(int w, int h, float[] xy, float[] vis) => Model(
        [Node("Constant", [], "keypoints", Tensor(Float16, [1, vis.Length, 2], RawHalf(xy))),
         Node("Constant", [], "visibility", Tensor(Float16, [1, vis.Length], RawHalf(vis)))],
        [Value("input", Float16, 1, 3, h, w)],
        [Value("keypoints", Float16, 1, vis.Length, 2), Value("visibility", Float16, 1, vis.Length)]);

    /// <summary>
    /// Writes the model as an asset file: the plain bytes go once through the detector's own
    /// LoadAsset (an XOR, its own inverse), so LoadAsset on the file gives the model back.
    /// </summary>
    public static string WriteAsset(byte[] model, Func<string, byte[]> loadAsset)
    {
        var path = Path.Combine(Path.GetTempPath(), "once-tiny-" + Guid.NewGuid().ToString("N") + ".onnx");
        File.WriteAllBytes(path, model);
        File.WriteAllBytes(path, loadAsset(path));
        return path;
    }
}
