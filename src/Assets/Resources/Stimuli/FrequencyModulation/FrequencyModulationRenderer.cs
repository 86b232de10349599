using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using UnityEngine;

namespace Stimuli.FM
{
	/// <summary>
	/// Renders the stimulus by constructing tones of the carrier frequencies modulated by sinusoids with rate and range parameters determined
	/// by the stimulus and presentation strategy.
	/// </summary>
	public class FrequencyModulationRenderer : SoundBase
	{
		private FrequencyModulationStimulus Stimulus
		{
			get { return stimBase as FrequencyModulationStimulus; }
		}

		/// <inheritdoc />
		public FrequencyModulationRenderer(FrequencyModulationStimulus stimulus) : base(stimulus) { }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
	        double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
	        // Samples are interleaved, frames times Channels. For example, 44100 Hz for 0.5 s
	        // gives floor(22050 + 1) = 22051 frames, or 44102 samples for two channels.
	        var length = (int)Math.Floor(Stimulus.SamplingRate * duration + 1) * Stimulus.Channels;
	        var waveform = new float[length];

	        // Get the configuration for the behavior of the carrier for each ear, that defines how and if it will be modulated.
	        var behavior = Stimulus.ModulationPresentation.GetBehavior();
	        
	        // Check/correct behaviors with 0 rate/range. Can't modulate if there's no modulation.
	        double fmr = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(false);
	        double tfmr = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(true);
	        double fmro = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(false);
	        double tfmro = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(true);
	        // A zero rate would divide by zero in the betas below. A rate of 1 with a range of 0
	        // gives beta 0, which is an unmodulated carrier.
	        if (fmr == 0)
	        {
		        fmr = 1;
		        fmro = 0;
	        }
	        if (tfmr == 0)
	        {
		        tfmr = 1;
		        tfmro = 0;
	        }
	        
	        // Calculate per-ear modulation parameters.
	        double[] gains = new double[2];
	        double[] betas = new double[2];
	        double[] omegas = new double[2];
	        // Each ear starts at unity gain and zero beta, so an unrecognized behavior plays an
	        // unmodulated carrier.
	        for(int e = 0; e < 2; ++e)
	        {
		        gains[e] = 1.0;
		        betas[e] = 0.0;
		        omegas[e] = 0.0;
		        switch (behavior[e])
		        {
			        case FMBehavior.Silence:
				        // To simply be silent, put the gain at 0.
				        gains[e] = 0.0;
				        break;
			        case FMBehavior.Reference:
				        // Reference must be modulated at the stimulus level even if not targeted, because the behavior is so set.
				        betas[e] = fmro / fmr;
				        omegas[e] = 2 * Math.PI * fmr;
						break;
			        case FMBehavior.Modulated:
				        if (target)
				        {
					        betas[e] = tfmro / tfmr;
					        omegas[e] = 2 * Math.PI * tfmr;
				        }
						else
				        {
							// Reference must be modulated at the stimulus level even if not targeted, because the behavior is so set.
							betas[e] = fmro / fmr;
							omegas[e] = 2 * Math.PI * fmr;
						}
				        break;
			        case FMBehavior.InverseModulated:
				        if (target)
				        {
					        // A negative beta mirrors the sweep, so this ear's frequency falls
					        // when the Modulated ear's rises.
					        betas[e] = -tfmro / tfmr;
					        omegas[e] = 2 * Math.PI * tfmr;
				        }
				        else
				        {
							// Reference must be modulated at the stimulus level even if not targeted, because the behavior is so set.
							betas[e] = fmro / fmr;
							omegas[e] = 2 * Math.PI * fmr;
						}
				        break;
			        default:
				        Debug.LogError($"Unexpected {nameof(FMBehavior)}: {behavior[e]}");
				        break;
		        }
	        }

	        // Iterate the carrier tones.
	        var carriers = Stimulus.CarrierDistribution.GetCarrierTones(target);
	        // Carriers are summed into the buffer with no rescaling.
	        foreach (var cct in carriers)
	        {
		        var carrier = cct;
		        var cfreq = 2 * Math.PI * carrier.frequency;
		        // Generate waveform.
		        for (int i = 0; i < length; i += 2)
		        {
			        // i counts interleaved samples, two per frame, so time comes out in seconds: i
			        // = 88200 at 44100 Hz is 1.0 s.
			        var time = (double)i / (Stimulus.SamplingRate * 2);

			        // Synthesize waveform.
			        for (int e = 0; e < 2; ++e)
			        {
				        // The phase cfreq·t + beta(1 − cos ωt) starts with zero offset. Its
				        // deviation peaks at beta·ω/2π, which equals the range: a 2 Hz rate with a
				        // 20 Hz range gives beta 10 and a swing of ±20 Hz.
				        waveform[i + e] +=
					        (float)(gains[e] *
					                (carrier.amplitude.RealRotation(cfreq * time +
					                                                betas[e] * (1.0 - Math.Cos(omegas[e] * time)))));
			        }
		        }
	        }

	        return new SimpleAudioClip(waveform, 2);
        }
    }
}
