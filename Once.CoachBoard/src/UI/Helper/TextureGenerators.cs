using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Once.CoachBoard.UI.Helper;

/// <summary>
/// Procedural pitch textures. The ground and grain tiles are generated once and cached:
/// every frame afterwards shifts them with a shader whose origin is the scene origin, so
/// the texture stays registered with the board's coordinate system while panning/zooming.
/// </summary>
public static class TextureGenerators
{
  public const string GrassString = "grass";
  public const string GrassLegacyString = "grass-legacy";
  public const string WoodString = "wood";

  private static readonly Dictionary<string, (string Base, string Shadow, string[] Highlights)> grassDesigns = new()
  {
    [GrassString] = ("#14270c", "#2a4d1a", new[] { "#11220a", "#1e3812", "#2b4f1b", "#3c6827", "#497a32" }),
    [GrassLegacyString] = ("#2a7a0e", "#3f9a1c", new[] { "#227f0a", "#2b8a10", "#35931a", "#419d22", "#4da82c" }),
  };

  private static readonly Dictionary<string, SKImage> tiles = [];

  private const int GrassTile = 256;
  private const int LightSpread = 8; // world units covered by one lighting tile
  private const int WoodTileWidth = 2048;
  private const int WoodRows = 32;
  private const float BoardWidth = 1554f;
  private const float BoardHeight = 874f;
  private const int SampleSize = 32;
  private const int MaxBackgroundImageSide = 3840;

  /// <summary>
  /// Ground tile of tinted turbulence and grass blades, overlaid with a low-resolution
  /// lighting layer that is stretched by <see cref="LightSpread"/> so it reads as soft
  /// light and shade across the field.
  /// </summary>
  public static void DrawGrassField(SKCanvas canvas, string design = GrassString, int seed = 1337)
  {
    ArgumentNullException.ThrowIfNull(canvas);
    SKRect clip = canvas.LocalClipBounds;
    if (clip.IsEmpty) return;
    // An unknown design name falls back to the default grass palette rather than throwing.
    if (!grassDesigns.TryGetValue(design, out var palette))
    {
      design = GrassString;
      palette = grassDesigns[design];
    }

    // The cache key combines design and seed, so each pair builds its tile once. The lighting key
    // is prefixed so it never collides with a ground key.
    SKImage ground = Tile(design + seed, GrassTile, GrassTile, tile =>
    {
      tile.Clear(SKColor.Parse(palette.Base));
      using (var noisePaint = new SKPaint())
      {
        // 3-octave turbulence, tinted with the design's shadow colour.
        using (SKShader noise = SKShader.CreatePerlinNoiseTurbulence(0.5f, 0.5f, 3, seed, new SKSizeI(GrassTile, GrassTile)))
        using (SKColorFilter tint = SKColorFilter.CreateBlendMode(SKColor.Parse(palette.Shadow), SKBlendMode.Modulate))
        {
          noisePaint.Shader = noise;
          noisePaint.BlendMode = SKBlendMode.Overlay;
          noisePaint.ColorFilter = tint;
          tile.DrawRect(SKRect.Create(GrassTile, GrassTile), noisePaint);
        }
      }
      SKColor[] highlights = new SKColor[palette.Highlights.Length];
      for (int i = 0; i < highlights.Length; i++) highlights[i] = SKColor.Parse(palette.Highlights[i]);
      DrawGrassTexture(tile, highlights, new Random(seed));
    });

    SKImage lighting = Tile("light" + design + seed, GrassTile, GrassTile, tile =>
    {
      using SKBitmap noise = new(GrassTile, GrassTile, false);
      using (SKCanvas gen = new(noise))
      {
        using SKPaint paint = new()
        {
          BlendMode = SKBlendMode.Src, // uninitialised memory may hold non-opaque pixel bits
        };
        // Seed + 1 keeps the lighting noise from being the same field as the ground turbulence.
        using (SKShader shader = SKShader.CreatePerlinNoiseFractalNoise(0.04f, 0.04f, 2, seed + 1, new SKSizeI(GrassTile, GrassTile)))
        {
          paint.Shader = shader;
          gen.DrawRect(SKRect.Create(GrassTile, GrassTile), paint);
        }
      }

      // The blob's apparent contrast comes from placing its values against the grass they
      // overlay, not from its own values. Pixel by pixel this applies the W3C soft-light
      // blend of the noise over the ground's mean colour and stores the result as a
      // colour plus alpha to be laid over the ground.

      SKBitmap layer = SKBitmap.FromImage(ground);
      try
      {
        // The grass' colour, averaged over the ground tile it is repeated on, in 0..1.
        float[] mean = new float[3];
        for (int y = 0; y < GrassTile; y++)
        {
          for (int x = 0; x < GrassTile; x++)
          {
            SKColor p = layer.GetPixel(x, y);
            mean[0] += p.Red;
            mean[1] += p.Green;
            mean[2] += p.Blue;
          }
        }
        // This divides by the pixel count (256 × 256 = 65536) and by 255 to bring the sums into
        // 0..1.
        for (int i = 0; i < 3; i++) mean[i] /= GrassTile * GrassTile * 255f;
        using SKBitmap result = new(GrassTile, GrassTile, false);
        float[] lit = new float[3];
        float[] blob = new float[3];
        for (int y = 0; y < GrassTile; y++)
        {
          for (int x = 0; x < GrassTile; x++)
          {
            SKColor n = noise.GetPixel(x, y);
            blob[0] = n.Red / 255f;
            blob[1] = n.Green / 255f;
            blob[2] = n.Blue / 255f;
            // A hair of the field's own contrast: enough to read as weather in the grass
            // rather than a single cloud drifting across a flat field.
            float force = n.Alpha / 255f * 80f / 255f;
            var strength = default(float);
            for (int i = 0; i < 3; i++)
            {
              // Soft light, per W3C compositing: for src <= 0.5, dst - (1 - 2*src) * dst*(1 - dst),
              // otherwise dst + (2*src - 1) * (D(dst) - dst), D as below.
              float dst = mean[i], src = blob[i];
              // D(dst) is the W3C helper: a cubic below 0.25 and the square root above. For
              // example, dst 0.16 gives ((2.56 − 12)·0.16 + 4)·0.16 ≈ 0.398.
              float d = dst <= .25f ? ((16 * dst - 12) * dst + 4) * dst : MathF.Sqrt(dst);
              float softLight = src <= .5f ? dst - (1 - 2 * src) * dst * (1 - dst) : dst + (2 * src - 1) * (d - dst);
              lit[i] = dst + force * (softLight - dst);
              // Every channel records how far it moves from the grass; the strongest
              // sets the pixel's alpha.
              if (dst is > 0 and < 1) strength = Math.Max(strength, lit[i] < dst ? (dst - lit[i]) / dst : (lit[i] - dst) / (1 - dst));
            }
            // No shift in any channel gives a fully transparent pixel, leaving the ground
            // untouched there.
            if (strength <= 0) result.SetPixel(x, y, SKColors.Transparent);
            else result.SetPixel(x, y, new(Alt(0), Alt(1), Alt(2), (byte)Math.Clamp(strength * 255 + .5f, 0, 255)));

            // Each channel solved for that alpha, so laid over the grass it yields the lit colour.
            byte Alt(int i) => (byte)Math.Clamp((lit[i] - mean[i] * (1 - strength)) / strength * 255 + .5f, 0, 255);
          }
        }
        tile.Clear(SKColors.Transparent);
        tile.DrawBitmap(result, 0, 0);
      }
      finally { layer.Dispose(); }
    });

    // The ground tile is sampled nearest-neighbour; the lighting tile is bilinear-filtered
    // and scaled up by LightSpread.

    using SKShader groundShader = ground.ToShader(SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, GroundSampling);
    using SKPaint groundPaint = new() { Shader = groundShader };
    canvas.DrawRect(clip, groundPaint);

    using SKShader lightingShader = lighting.ToShader(SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, LightSampling, SKMatrix.CreateScale(LightSpread, LightSpread));
    using SKPaint lightingPaint = new() { Shader = lightingShader };
    canvas.DrawRect(clip, lightingPaint);
  }

  private static readonly SKSamplingOptions GroundSampling = new(SKFilterMode.Nearest);
  private static readonly SKSamplingOptions LightSampling = new(SKFilterMode.Linear);
  private static readonly SKSamplingOptions BackgroundSampling = new(SKFilterMode.Linear, SKMipmapMode.Linear);

  private static SKImage Tile(string name, int width, int height, Action<SKCanvas> paint)
  {
    // Lookup and generation both run under the lock, so concurrent callers build a given key only
    // once and all get the same image.
    lock (tiles)
    {
      if (!tiles.TryGetValue(name, out SKImage? texture))
      {
        using SKBitmap bitmap = new(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
        using (SKCanvas canvas = new(bitmap))
        {
          paint(canvas);
        }
        texture = SKImage.FromBitmap(bitmap);
        tiles[name] = texture;
      }
      return texture;
    }
  }

  private static void DrawGrassTexture(SKCanvas canvas, SKColor[] grassPalette, Random random)
  {
    SKRect rect = canvas.LocalClipBounds;
    using SKPaint grassPaint = new()
    {
      IsAntialias = true,
      Style = SKPaintStyle.Stroke,
      StrokeCap = SKStrokeCap.Round
    };
    // Blade count scales with tile area: 256 × 256 / 2 = 32768 blades per ground tile.
    int bladeCount = (int)(rect.Width * rect.Height / 2);
    for (int i = 0; i < bladeCount; i++)
    {
      float x = (float)random.NextDouble() * rect.Width;
      float y = (float)random.NextDouble() * rect.Height;
      float length = (float)random.NextDouble() * 3 + 2;
      float angle = (float)(random.NextDouble() * Math.PI * 2);

      float endX = x + (float)Math.Cos(angle) * length;
      float endY = y + (float)Math.Sin(angle) * length;

      SKColor baseColor = grassPalette[random.Next(grassPalette.Length)];
      grassPaint.Color = baseColor.WithAlpha((byte)random.Next(140, 255));
      grassPaint.StrokeWidth = (float)random.NextDouble() * 0.8f + 0.6f;

      // About half the blades are straight lines. The rest bend through a control point jittered
      // up to ±1.5 around the midpoint.
      if (random.NextDouble() > 0.5)
      {
        canvas.DrawLine(x, y, endX, endY, grassPaint);
        continue;
      }

      float curveX = (x + endX) / 2 + (float)(random.NextDouble() - 0.5) * 3;
      float curveY = (y + endY) / 2 + (float)(random.NextDouble() - 0.5) * 3;
      using SKPath path = new();
      path.MoveTo(x, y);
      path.QuadTo(curveX, curveY, endX, endY);
      canvas.DrawPath(path, grassPaint);
    }
  }

  public static void UniformColorField(SKCanvas canvas, string color = "#000000") => canvas.Clear(SKColor.Parse(color));

  // The background is decoded at most once per source: the renderer repaints every
  // frame, and even a cheap decode+dispose on the UI thread's critical path is a
  // needless cost.
  private static readonly List<(string Source, SKImage? Image, SKColor Fill)> backgroundImages = [];

  /// <summary>
  /// Decodes the background once per source and keeps the decoded image, longest side
  /// capped at <see cref="MaxBackgroundImageSide"/>, together with its mean colour.
  /// The image is null when the source cannot be decoded.
  /// </summary>
  public static (SKImage? Image, SKColor MeanColor) GetBackgroundImage(string source)
  {
    lock (backgroundImages)
    {
      // The list is kept most-recent-first. A hit is moved to the front, and a miss is inserted at
      // the front, pushing out the third entry.
      int entry = backgroundImages.FindIndex(e => e.Source == source);
      if (entry < 0)
      {
        // At most two live at once, so the cache is bounded.
        SKImage? image = DecodeBackgroundImage(source);
        // A source that fails to decode is still cached with a black fill, so it is not decoded
        // again while it stays in the list.
        backgroundImages.Insert(0, (source, image, image is null ? SKColors.Black : CoverMeanColor(image)));
        if (backgroundImages.Count > 2) backgroundImages.RemoveAt(2);
      }
      else if (entry > 0)
      {
        (string Source, SKImage? Image, SKColor Fill) hit = backgroundImages[entry];
        backgroundImages.RemoveAt(entry);
        backgroundImages.Insert(0, hit);
      }
      // After either branch the requested source is always at index 0.
      return (backgroundImages[0].Image, backgroundImages[0].Fill);
    }
  }

  private static SKImage? DecodeBackgroundImage(string source)
  {
    try
    {
      using SKBitmap? full = BitmapExtensions.LoadSKBitmap(source);
      if (full is null || full.Width <= 0 || full.Height <= 0) return null;
      int longSide = Math.Max(full.Width, full.Height);
      // Images within the cap are used at full size without resampling.
      if (longSide <= MaxBackgroundImageSide) return SKImage.FromBitmap(full);
      float scale = (float)MaxBackgroundImageSide / longSide;
      // Math.Max keeps each side at least 1 pixel for extreme aspect ratios. For example, 7680×1
      // scales by 0.5 to 3840×1.
      SKImageInfo info = new(Math.Max(1, (int)(full.Width * scale)), Math.Max(1, (int)(full.Height * scale)));
      using SKBitmap? smaller = full.Resize(info, new SKSamplingOptions(SKCubicResampler.Mitchell));
      return smaller is null ? null : SKImage.FromBitmap(smaller);
    }
    catch (Exception) { return null; }
  }

  /// <summary>
  /// Paints the backdrop into <paramref name="frame"/>, centred like an Avalonia image
  /// with UniformToFill sizing: the image is cropped to fill the frame, never distorted. Returns
  /// false when the background could not be decoded (caller falls back to grass).
  /// </summary>
  public static bool DrawImageBackground(SKCanvas canvas, string source, SKRect frame)
  {
    (SKImage? image, SKColor fill) = GetBackgroundImage(source);
    if (image is null) return false;
    // first a flood of the image's own mean colour, so everything outside the frame
    // shows that colour rather than black;
    canvas.Clear(fill);
    // An empty frame still counts as success: the fill colour is already painted.
    if (frame.Width <= 0 || frame.Height <= 0) return true;
    // and then the image on top, clipped to the frame.
    canvas.Save();
    // The clip keeps resampled edge pixels from bleeding outside the frame.
    canvas.ClipRect(frame);
    canvas.DrawImage(image, CoverSourceRect(image.Width, image.Height, frame.Width, frame.Height), frame, BackgroundSampling);
    canvas.Restore();
    return true;
  }

  public static SKRect CoverSourceRect(int width, int height, float frameWidth, float frameHeight)
  {
    // The larger of the two scales makes the frame fill in both directions, and the excess is
    // cropped equally from both sides. For example, a 2000×1000 image in a 1554×874 frame gives a
    // scale of max(0.777, 0.874) = 0.874, a source rect of 1778×1000, and a left offset of 111.
    float scale = Math.Max(frameWidth / width, frameHeight / height);
    float sourceWidth = frameWidth / scale;
    float sourceHeight = frameHeight / scale;
    float left = (width - sourceWidth) / 2;
    float top = (height - sourceHeight) / 2;
    return new(left, top, left + sourceWidth, top + sourceHeight);
  }
  // The last edge colour computed is remembered together with its source.
  private static (string Source, string? Hex)? lastEdgeColor;

  /// <summary>
  /// The mean colour of the outermost rows and columns of the downsampled image, or null
  /// when that margin is mostly transparent or the image is unreadable.
  /// </summary>
  public static string? EdgeColorHex(string source)
  {
    // Only the most recent source is remembered. A null result is cached as well, so an unreadable
    // source is not reloaded until a different source is asked for.
    if (lastEdgeColor is (var provided, var hex) && provided == source) return hex;
    hex = null;
    try
    {
      using SKBitmap? full = BitmapExtensions.LoadSKBitmap(source);
      if (full is not null && full.Width > 0 && full.Height > 0)
      {
        using SKImage image = SKImage.FromBitmap(full);
        using SKBitmap sample = DrawSample(image, new(0, 0, image.Width, image.Height));
        if (MeanColor(sample, ringOnly: true) is { } mean)
          hex = $"#{mean.Red:x2}{mean.Green:x2}{mean.Blue:x2}";
      }
    }
    catch (Exception) { hex = null; }
    lastEdgeColor = (source, hex);
    return hex;
  }

  /// <summary>
  /// The mean colour of the part of the image that a board-sized frame shows.
  /// </summary>
  private static SKColor CoverMeanColor(SKImage image)
  {
    using SKBitmap sample = DrawSample(image, CoverSourceRect(image.Width, image.Height, BoardWidth, BoardHeight));
    // The mean is taken only over the region a board-sized frame would show, so the flood colour
    // matches what surrounds the visible crop.
    return MeanColor(sample, ringOnly: false) is { } mean ? mean : SKColors.Black;
  }

  // Downsamples the given region of the image into a small premultiplied square.
  private static SKBitmap DrawSample(SKImage image, SKRect sourceRect)
  {
    SKBitmap sample = new(SampleSize, SampleSize, SKColorType.Rgba8888, SKAlphaType.Premul);
    using SKCanvas canvas = new(sample);
    // Parts of the sample not covered by the image stay transparent and so drop out of the
    // alpha-weighted mean.
    canvas.Clear(SKColors.Transparent);
    canvas.DrawImage(image, sourceRect, new(0, 0, SampleSize, SampleSize), BackgroundSampling);
    return sample;
  }

  private static SKColor? MeanColor(SKBitmap sample, bool ringOnly)
  {
    double r = 0, g = 0, b = 0, alpha = 0;
    int considered = 0, opaque = 0;
    for (int y = 0; y < sample.Height; y++)
      for (int x = 0; x < sample.Width; x++)
      {
        // With ringOnly set, only the outermost one-pixel border is counted. On the 32×32 sample
        // that is 124 pixels.
        if (ringOnly && (x > 0 && y > 0 && x < sample.Width - 1 && y < sample.Height - 1)) continue;
        SKColor p = sample.GetPixel(x, y);
        considered++;
        if (p.Alpha >= 128) opaque++;
        // Channels are weighted by alpha, so faint pixels contribute little and fully transparent
        // ones nothing.
        double a = p.Alpha / 255d;
        r += p.Red * a;
        g += p.Green * a;
        b += p.Blue * a;
        alpha += a;
      }
    // The result is null when nothing is visible or, for the ring, when fewer than half of its
    // pixels are at least half opaque.
    if (alpha <= 0 || (ringOnly && opaque * 2 < considered)) return null;
    return new((byte)Math.Round(r / alpha), (byte)Math.Round(g / alpha), (byte)Math.Round(b / alpha));
  }

  public static void GenerateWoodTexture(SKCanvas canvas, int plankHeight = 32)
  {
    ArgumentNullException.ThrowIfNull(canvas);
    SKRect clip = canvas.LocalClipBounds;
    if (clip.IsEmpty) return;
    int tileWidth = WoodTileWidth;
    // The tile height follows plankHeight, and plankHeight is part of the cache key, so each plank
    // height gets its own tile.
    int tileHeight = WoodRows * plankHeight;
    SKImage planks = Tile(WoodString + plankHeight, tileWidth, tileHeight, tile =>
    {
      tile.Clear(SKColors.White);
      SKColor baseWood = new(233, 191, 131);
      int seed = 42;
      const int seedStep = 100;
      for (int y = 0; y < WoodRows; y++)
      {
        // The per-row seed is fixed, so the cached tile comes out the same on every run for a
        // given plank height.
        seed += seedStep;
        System.Random random = new(seed);

        int top = y * plankHeight;
        int bottom = top + plankHeight;

        // A random starting offset per row staggers the plank joints between neighbouring rows.
        int x = -random.Next(tileWidth);
        int rowEnd = x + tileWidth;
        while (x < rowEnd)
        {
          int width = random.Next(150, 400);
          // The last plank in a row absorbs the remainder, so every row ends exactly one tile
          // width after it starts and no sliver narrower than 150 is left. That plank can
          // therefore be up to about 549 wide.
          if (rowEnd - (x + width) < 150) width = rowEnd - x;
          float brightness = (float)(random.NextDouble() * 0.16 - 0.08);
          float warmOffset = (float)(random.NextDouble() * 10 - 5);
          var color = OffsetColor(baseWood, brightness, warmOffset);
          // Every copy of a plank shares its grain seed.
          int grainSeed = random.Next();
          // The row starts at a negative x, so a plank can hang off the left edge. Its second
          // copy, shifted by one tile width, draws the cut-off part at the right edge so the tile
          // repeats without a seam. Copies lying fully left of zero are skipped.
          for (int copy = x; copy < tileWidth; copy += tileWidth)
          {
            if (copy + width <= 0) continue;
            SKRect plankRect = new(copy, top, copy + width, bottom);
            using SKPaint paint = new()
            {
              Color = color,
              Style = SKPaintStyle.Fill
            };
            tile.DrawRect(plankRect, paint);
            ApplyWoodGrain(tile, plankRect, new Random(grainSeed), new(tileWidth, tileHeight));
          }
          x += width;
        }
      }
    });

    using SKShader plankShader = planks.ToShader(SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, LightSampling);
    using SKPaint woodPaint = new() { Shader = plankShader };
    canvas.DrawRect(clip, woodPaint);
  }

  private static void ApplyWoodGrain(SKCanvas canvas, SKRect rect, Random random, SKSizeI tile)
  {
    using SKShader grainMixer = SKShader.CreatePerlinNoiseTurbulence(0.008f, 0.015f, 2, random.Next(1000), tile);
    using SKPaint grainPaint = new()
    {
      Shader = grainMixer,
      BlendMode = SKBlendMode.Overlay,
      ColorFilter = SKColorFilter.CreateBlendMode(new(255, 230, 200, 25), SKBlendMode.SrcIn)
    };
    canvas.DrawRect(rect, grainPaint);

    // Each plank gets 5 to 11 faint lines of alpha 8 to 21, randomly dark brown or off-white.
    int lineCount = random.Next(5, 12);
    for (int i = 0; i < lineCount; i++)
    {
      float y = rect.Top + (float)random.NextDouble() * rect.Height;
      float thickness = (float)random.NextDouble() * 1.5f + 0.5f;
      byte alpha = (byte)random.Next(8, 22);
      SKColor color = random.Next(0, 2) == 0
        ? new(120, 80, 40, alpha)
        : new(255, 255, 240, alpha);
      using SKPaint paint = new()
      {
        Color = color,
        StrokeWidth = thickness,
        Style = SKPaintStyle.Stroke
      };
      canvas.DrawLine(rect.Left, y, rect.Right, y, paint);
    }
  }

  private static SKColor OffsetColor(SKColor baseColor, float brightness, float warmOffset)
  {
    // A positive warm offset raises red and lowers blue by the same amount, and brightness scales
    // all three channels. All results are clamped to 0..255.
    int r = Math.Clamp((int)(baseColor.Red * (1 + brightness) + warmOffset), 0, 255);
    int g = Math.Clamp((int)(baseColor.Green * (1 + brightness)), 0, 255);
    int b = Math.Clamp((int)(baseColor.Blue * (1 + brightness) - warmOffset), 0, 255);
    return new((byte)r, (byte)g, (byte)b);
  }
}
