// The spectrogram half of StimulusCollectionRenderer (the other half is StimulusCollectionRenderer.cs).
using System;
using System.Collections.Generic;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Visualization;

using UnityEngine;

using AudioChannel = RALNOFEN.Audio.AudioChannel;

public partial class StimulusCollectionRenderer
{
    /// <summary>
    /// Window length passed to every SpectralDecomp built below.
    /// </summary>
    private const int SPECTROGRAM_WINDOW = 1024;
    /// <summary>
    /// Target number of time columns per channel; GetSpectrogram divides the channel length by it
    /// to pick the hop size.
    /// </summary>
    private const int SPECTROGRAM_COLUMNS = 800;
    private const int SPECTROGRAM_FREQ_PIXELS = 400;
    /// <summary>
    /// Width in pixels of the white strip left between the left and right spectrograms when both
    /// channels are drawn.
    /// </summary>
    private const int SPECTROGRAM_GAP = 10;

    // Time runs along x, frequency (freqLB to freqUB) up y, level in dB coloured from minAmplitude to 0;
    // for both channels the left and right spectrograms stand side by side.
    private PlotData GetSpectrogram(double freqLB, double freqUB, bool linear, int index, AudioChannel channel, double minAmplitude)
    {
        // A sound that isn't ready is logged and gives an empty graphic rather than an exception.
        if (!SoundReady(index))
        {
            Debug.LogError($"Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        IBGCStream stream = stimuli[index];
        // The upper bound is capped at half the sampling rate, e.g. 30000 Hz at 44100 Hz becomes
        // 22050; yBounds below uses this capped value.
        freqUB = Math.Min(freqUB, stream.SamplingRate / 2);
        // Integer division floors the step, and sounds shorter than 800 samples per channel would
        // give 0, so the step is kept at least 1; e.g. 80000 samples give a step of 100.
        int stepSize = Math.Max(1, stream.ChannelSamples / SPECTROGRAM_COLUMNS);

        List<SpectralDecomp> decomps = new();
        switch (channel)
        {
        case AudioChannel.Left:
            decomps.Add(new SpectralDecomp(stream, 0, SPECTROGRAM_WINDOW, stepSize));
            break;
        case AudioChannel.Right:
            decomps.Add(new SpectralDecomp(stream, 1, SPECTROGRAM_WINDOW, stepSize));
            break;
        case AudioChannel.Both:
            decomps.Add(new SpectralDecomp(stream, 0, SPECTROGRAM_WINDOW, stepSize));
            decomps.Add(new SpectralDecomp(stream, 1, SPECTROGRAM_WINDOW, stepSize));
            break;
        default:
            throw new ArgumentException($"Unexpected Channel: {channel}");
        }

        // Only the first decomposition's window count sizes the texture. With both channels and
        // 800 windows the width is 2*800+10 = 1610, and the right channel starts at x = 810.
        int windows = decomps[0].spectralValues.GetLength(0);
        Texture2D tex = new(decomps.Count * windows + (decomps.Count - 1) * SPECTROGRAM_GAP, SPECTROGRAM_FREQ_PIXELS)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        // Every pixel starts white, so the gap columns, which no FillSpectrogram call is given,
        // stay white.
        for (int i = 0; i < tex.width; i++)
        {
            for (int j = 0; j < tex.height; j++)
            {
                tex.SetPixel(i, j, Color.white);
            }
        }
        for (int d = 0; d < decomps.Count; d++)
        {
            FillSpectrogram(decomps[d], tex, linear, freqLB, freqUB, minAmplitude, d * (windows + SPECTROGRAM_GAP), SPECTROGRAM_FREQ_PIXELS);
        }
        // Apply uploads the SetPixel changes to the GPU; without it the plot would not show them.
        tex.Apply();

        PlotData output = new SimplePlotData();
        output.plot = tex;
        output.xBounds = new(0f, (float)stream.Duration());
        output.yBounds = new((float)freqLB, (float)freqUB);
        return output;
    }
}
