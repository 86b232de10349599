/*
 * Supplies display names for ripple directions and the sideband math used by the modulation
 * envelopes. Both sideband generators walk band indices and fetch each amplitude from a memoizing
 * helper keyed by band in a caller-supplied dictionary. They skip zero amplitudes and shift each
 * band's phase by index × spectralPhase and its frequency by index × modulationRate.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using UnityEngine;
namespace Stimuli.STM
{
    public static class STMEnumExtensions
    {
        public static string ToDisplayName(this RippleDirection direction)
        {
            return direction switch
            {
                RippleDirection.Up => "Up",
                RippleDirection.Down => "Down",
                _ => LogDirection(direction)
            };

            string LogDirection(RippleDirection direction)
            {
                Debug.LogError($"Unexpected RippleDirection: {direction}");
                return "";
            }
        }

        public static IEnumerable<ComplexCarrierTone> LinCarrierToneSideBands(this IModulationEnvelope envelope, double modulationDepth,
            ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandAmplitudeCache, double modulationRate,
            double spectralPhase)
        {
            // Bands run from -1 to +1. With modulationRate 4, a 1000 Hz carrier yields tones at
            // 996, 1000 and 1004 Hz.
            for (int i = -1; i <= 1; i++)
            {
                double amplitude =
                    STMEnumExtensions.GetLinBandAmplitude(modulationDepth, sideBandAmplitudeCache, i);
                // At depth 0 both side amplitudes are 0 and are skipped, which leaves only the
                // carrier.
                if (amplitude == 0) continue;
                yield return new ComplexCarrierTone(amplitude, carrierTone.SpectralPhase + (double) i * spectralPhase,
                    carrierTone.Frequency + (double) i * modulationRate);
            }
        }

        public static IEnumerable<ComplexCarrierTone> ExpCarrierToneSideBands(this IExponentialModulator modulator,
            double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandAmplitudeCache, double modulationRate,
            double spectralPhase)
        {
            // A zero depth starts at band 0 and skips the lower seven bands. Otherwise bands -7 to
            // +7 give up to fifteen tones, and odd bands also get getBandPhase's shift.
            for (int i = modulationDepth == 0 ? 0 : -7; i <= 7; i++)
            {
                double amplitude = modulator.GetExpBandAmplitude(modulationDepth, sideBandAmplitudeCache, i);
                if (amplitude == 0) continue;
                yield return new ComplexCarrierTone(amplitude, carrierTone.SpectralPhase + (double) i * spectralPhase + getBandPhase(i),
                    carrierTone.Frequency + (double) i * modulationRate);
            }
        }

        /// <summary>
        /// The cache is keyed by band only, so it has to be cleared or replaced whenever
        /// modulationDepth changes; otherwise the amplitude for the earlier depth is returned.
        /// </summary>
        public static double GetLinBandAmplitude(double modulationDepth, Dictionary<int, double> sideBandAmplitudeCache, int band)
        {
            if (sideBandAmplitudeCache.ContainsKey(band))
            {
                return sideBandAmplitudeCache[band];
            }
            double amplitude;
            switch (band)
            {
                case 0:
                    amplitude = 1;
                    break;
                case 1:
                    // The upper sideband is negative: depth 0.2 gives -0.1 here and +0.1 for band
                    // -1, while the carrier stays at 1.
                    amplitude = -0.5 * modulationDepth;
                    break;
                case -1:
                    amplitude = 0.5 * modulationDepth;
                    break;
                default:
                    Debug.LogError($"Unexpected sideBand: {band}");
                    amplitude = 0;
                    break;
            }

            sideBandAmplitudeCache[band] = amplitude;
            return amplitude;
        }

        public static double GetExpBandAmplitude(this IExponentialModulator modulator, double modulationDepth, Dictionary<int, double> sideBandAmplitudeCache, int band)
        {
            if (sideBandAmplitudeCache.ContainsKey(band))
            {
                return sideBandAmplitudeCache[band];
            }

            double amplitude;
            // Converts the dB depth to the Bessel argument, beta = depth·ln10/20, so a depth of 20
            // dB gives beta ≈ 2.303.
            double beta = (modulationDepth * Math.Log(10)) / 20;
            if (band == 0)
            {
                amplitude = Bessel.Bessi(0, beta, modulator.BesselCache);
            }
            else if (Math.Abs(band) % 2 == 0)
            {
                // For even bands the sign is -1 when |band|/2 is odd, so bands ±2 and ±6 are
                // negative and ±4 positive.
                double sign = ((Math.Abs(band) / 2) % 2 == 1) ? -1 : 1;
                amplitude = sign * Bessel.Bessi(Math.Abs(band), beta, modulator.BesselCache);
            }
            else
            {
                // For odd bands the sign is -1 when (|band|-1)/2 is odd, and it is then flipped
                // for positive bands. Band 1 gives -1, band -1 gives +1, band 3 gives +1 and band
                // -3 gives -1.
                double sign = (((Math.Abs(band) - 1) / 2) % 2 == 1) ? -1 : 1;
                if (band > 0) sign *= -1;
                amplitude = sign * Bessel.Bessi(Math.Abs(band), beta, modulator.BesselCache);
            }

            sideBandAmplitudeCache[band] = amplitude;
            return amplitude;
        }

        /// <summary>
        /// Returns -π/2 for odd bands, negatives included because Math.Abs is taken first, and 0
        /// for even bands.
        /// </summary>
        private static double getBandPhase(int band)
        {
            if (Math.Abs(band) % 2 == 1) return -Math.PI / 2;
            return 0;
        }
    }
}
