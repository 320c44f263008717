/*
 * Models recorded engine pressure data in memory and derives results from it. An EngineData built
 * with its three-argument constructor allocates the whole tree up front: cycles, each holding one
 * or more Revolution objects, each holding a fixed array of AnglePressureVoltage readings.
 * Readings are then filled through AddEngineDataReading. CalculateVolume fills in cylinder volumes
 * from an EngineParams geometry and records the swept volume. CalculateIMEP then turns each
 * cycle's pressure-volume loop into IMEP and indicated power. So CalculateVolume, and SetSpeed for
 * the power figure, must run before CalculateIMEP, and every routine that touches Revs[1] needs at
 * least two revolutions per cycle.
 */
using System;
using System.Linq;

namespace ELNODOR.BRILELIN
{
    public class EISdataLogic
    {
        /// <summary>
        /// Only twoStroke is singled out by the shown code: CalculateIMEP integrates one revolution
        /// for it, while fourStroke and Diesel both use two.
        /// </summary>
        public enum EngineType { fourStroke, twoStroke, Diesel };
        /// <summary>
        /// A value type, so assigning CycleParameters copies all three numbers rather than sharing
        /// them; SetSpeed, CalculateIMEP and EmptyOutCycle1 write into it in place.
        /// </summary>
        public struct SpeedIMEPPower
        {
            public float Speed;
            public float IMEP;
            public float IndicatedPower;
        }

        
        /// <summary>
        /// A structure that holds Data from the EIS File, it is used by EIS Legacy files.
        /// </summary>
        [System.Xml.Serialization.XmlRootAttribute("ECA100")]
        public class EISData
        {
            private EngineParams engParams;
            private EngineData engData;

            public EISData()
            {
            }

            /// <summary>
            /// When EISData is the root, these properties serialize as child elements named after
            /// the properties, since the root attributes on EngineParams and EngineData apply only
            /// when those types are serialized on their own.
            /// </summary>
            public EngineParams Params
            {
                get
                {
                    return engParams;
                }
                set
                {
                    engParams = value;
                }
            }

            public EngineData Data
            {
                get
                {
                    return engData;
                }
                set
                {
                    engData = value;
                }
            }
        }

        /// <summary>
        /// A structure that holds all data associated with each piece of data collected from the SPI file.
        /// </summary>
        public class AnglePressureVoltage
        {
            /// <summary>
            /// Angle is fixed by the Revolution constructor, Volume is written by CalculateVolume,
            /// and Pressure and Voltage are written by AddEngineDataReading, EmptyOutCycle1 and
            /// SwapCurvesIfRequired.
            /// </summary>
            public int Angle;
            public float Volume;
            public float Pressure;
            public float Voltage;
        }

        /// <summary>
        /// This structure is one revolution of data.
        /// </summary>
        public class Revolution
        {
            private AnglePressureVoltage[] readings;

            public Revolution()
            { }

            /// <summary>
            /// Labels each reading with a whole-degree angle starting at -180, so 360 readings get
            /// -180 through 179 and index ReadingsPerRev/2 gets 0.
            /// </summary>
            public Revolution(int ReadingsPerRev)
            {
                int i = -180;
                readings = new AnglePressureVoltage[ReadingsPerRev];
                for (int j = 0; j < ReadingsPerRev; j++)
                {
                    readings[j] = new AnglePressureVoltage();
                    readings[j].Angle = i++;
                    // The check comes after the increment, so 179 is the last angle written before
                    // the wrap; with 720 readings the sequence -180..179 simply repeats.
                    if (i == 180)
                    {
                        i = -180;
                    }
                }
            }

            /// <summary>
            /// With XmlSerializer this writes each array item as a sibling Reading element with no
            /// wrapping element around the array.
            /// </summary>
            [System.Xml.Serialization.XmlElementAttribute("Reading")]
            public AnglePressureVoltage[] Readings
            {
                get
                {
                    return readings;
                }
                set
                {
                    readings = value;
                }
            }
        }

        /// <summary>
        /// A structure that holds all data relevant to each cycle
        /// </summary>
        public class Cycle
        {
            /// <summary>
            /// Starts as all zeros; Speed comes from SetSpeed, and IMEP and IndicatedPower come
            /// from CalculateIMEP.
            /// </summary>
            public SpeedIMEPPower CycleParameters;

            public Cycle()
            { }

            /// <summary>
            /// Constructor for a Cycle.
            /// </summary>
            /// <param name="NoOfRevsPerCycle">How many revs per cycle.  Effectively 1 for a 2 stroke 2 for a 4 stroke</param>
            /// <param name="ReadingsPerRev">How many readings to collect in each rev.</param>
            public Cycle(int NoOfRevsPerCycle, int ReadingsPerRev)
            {
                // The field is assigned first because the loop writes through the Revs getter,
                // which returns this same array.
                revs = new Revolution[NoOfRevsPerCycle];
                for (int i = 0; i < NoOfRevsPerCycle; i++)
                {
                    Revs[i] = new Revolution(ReadingsPerRev);
                }
            }

            private Revolution[] revs;

            public Revolution[] Revs
            {
                get
                {
                    return revs;
                }
                set
                {
                    revs = value;
                }
            }
        }

        /// <summary>
        /// A structure that holds all configurable engine parameters.
        /// </summary>
        [System.Xml.Serialization.XmlRootAttribute("Parameters")]
        public class EngineParams
        {
            /// <summary>
            /// Left at its default of fourStroke, the first enum member, which matches the default
            /// description and geometry values below.
            /// </summary>
            private EngineType engType;
            private string description = "Default 4 Stroke";
            private float fCrankArmRadius = 19.0f;
            private float fConRodLength = 70.0f;
            private float fCompressionRatio = 6.5f;
            private float fEngineBore = 51.0f;
            private int iPeakCylinderPressure = 200;
            private float fSensitivity = 15.0f;

            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public int PeakCylinderPressure
            {
                get { return iPeakCylinderPressure; }
                set { iPeakCylinderPressure = value; }
            }

            public float Sensitivity
            {
                get { return fSensitivity; }
                set { fSensitivity = value; }
            }

            public float CrankArmRadius
            {
                get { return fCrankArmRadius; }
                set { fCrankArmRadius = value; }
            }

            public float ConRodLength
            {
                get { return fConRodLength; }
                set { fConRodLength = value; }
            }

            public float CompressionRatio
            {
                get { return fCompressionRatio; }
                set { fCompressionRatio = value; }
            }

            public float EngineBore
            {
                get { return fEngineBore; }
                set { fEngineBore = value; }
            }

            public EngineType EngType
            {
                get { return engType; }
                set { engType = value; }
            }

            public struct ChargeAmpSettings
            {
                public string hundreds;
                public string tens;
                public string ones;
                public string multiplier;
            }

            /// <summary>
            /// Splits the rounded product of sensitivity and pressure into three leading digits
            /// plus a count of extra digits. With the defaults, 15 × 200 = 3000 gives hundreds "3",
            /// tens "0", ones "0" and multiplier "1", i.e. 300 with one more decimal place.
            /// </summary>
            public ChargeAmpSettings CalculateAmpSettings(int tempPressure, float tempSensitivity)
            {
                ChargeAmpSettings temp = new ChargeAmpSettings();

                // Convert.ToInt16 rounds to the nearest integer (ties to even) and throws
                // OverflowException for a product above 32767 or below -32768.
                String s = Convert.ToInt16(tempSensitivity * tempPressure).ToString();
                int numChar = s.Length;

                // Short values are padded with leading "0" digits; a product of 0 yields "0" in
                // every field.
                if (numChar == 1)
                {
                    temp.ones = s;
                    temp.tens = "0";
                    temp.hundreds = "0";
                    temp.multiplier = "0";
                }
                else if (numChar == 2)
                {
                    temp.ones = s[1].ToString();
                    temp.tens = s[0].ToString();
                    temp.hundreds = "0";
                    temp.multiplier = "0";
                }
                else if (numChar >= 3)
                {
                    // Digits after the third are dropped, not rounded: 3456 gives 3, 4, 5 with
                    // multiplier "1".
                    temp.ones = s[2].ToString();
                    temp.tens = s[1].ToString();
                    temp.hundreds = s[0].ToString();
                    temp.multiplier = (numChar - 3).ToString();
                }

                return temp;
            }

            /// <summary>
            /// Compares only the geometry and engine type, with exact float equality; description,
            /// peak pressure and sensitivity may differ and still count as the same.
            /// </summary>
            public bool IsSame(EngineParams other)
            {
                if (other.fCompressionRatio != this.fCompressionRatio)
                {
                    return false;
                }
                if (other.fConRodLength != this.fConRodLength)
                {
                    return false;
                }
                if (other.fCrankArmRadius != this.fCrankArmRadius)
                {
                    return false;
                }
                if (other.fEngineBore != this.fEngineBore)
                {
                    return false;
                }
                if (other.engType != this.engType)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A structure that holds all associated engine data.
        /// </summary>
        [System.Xml.Serialization.XmlRootAttribute("Data")]
        public class EngineData
        {
            /// <summary>
            /// Defaults describe an unscaled ±10 V auxiliary channel; scaling by multiplier and
            /// offset is left to the drawing code, per the note on AddEngineDataReading.
            /// </summary>
            private float secondaryMultiplier = 1.0f;
            private float secondaryOffset = 0.0f;
            private string secondaryDesc = "Auxiliary Input";
            private string secondaryUnits = "V";
            private bool sampleSecondaryInput = false;
            private float secondaryMax = 10.0f;
            private float secondaryMin = (-10.0f);
            /// <summary>
            /// These counts are private, so XmlSerializer neither writes nor restores them; after
            /// the parameterless constructor they stay zero and every loop bounded by them runs no
            /// iterations.
            /// </summary>
            private int iNoOfCycles;
            private int iReadingsPerRev;
            private int iNoOfRevsPerCycle;
            /// <summary>
            /// Set only by CalculateVolume and divided into by CalculateIMEP, so it is zero until
            /// CalculateVolume has run.
            /// </summary>
            private float fSweptVolume;
            private Cycle[] cycles;

            public EngineData()
            {
            }

            /// <summary>
            /// Constructor for Engine Data - Initializes everything
            /// </summary>
            /// <param name="NoOfCycles">How many cycles in the file</param>
            /// <param name="ReadingsPerRev">How many data readings taken per revolution (or in the case of 2 stroke both revs)</param>
            /// <param name="NoOfRevsPerCycle">1 - 2 Stroke, 2 - 4 Stroke (obvs!)</param>
            public EngineData(int NoOfCycles, int ReadingsPerRev, int NoOfRevsPerCycle)
            {
                // Allocates every Cycle, Revolution and reading object here, so the add, get and
                // calculate methods can index straight into them without null checks.
                iNoOfCycles = NoOfCycles;
                iNoOfRevsPerCycle = NoOfRevsPerCycle;
                iReadingsPerRev = ReadingsPerRev;

                cycles = new Cycle[NoOfCycles];
                for (int i = 0; i < NoOfCycles; i++)
                {
                    cycles[i] = new Cycle(NoOfRevsPerCycle, ReadingsPerRev);
                }
            }

            /// <summary>
            /// Throws IndexOutOfRangeException if iCycle is outside 0..NoOfCycles-1; the stored
            /// speed scales the IndicatedPower computed later by CalculateIMEP.
            /// </summary>
            public void SetSpeed(float fSpeed, int iCycle)
            {
                cycles[iCycle].CycleParameters.Speed = fSpeed;
            }

            /// <summary>
            /// Loops over this object's cycle count, so the source needs at least as many cycles.
            /// Revolution is a class, so the copied Revs entries are the source's own objects, and
            /// later writes through either EngineData are seen by both.
            /// </summary>
            public void CopyData(EngineData SrcData)
            {
                for (int i = 0; i < iNoOfCycles; i++)
                {
                    // CycleParameters is a struct, so speed, IMEP and power are copied by value
                    // and stay independent.
                    cycles[i].CycleParameters = SrcData.cycles[i].CycleParameters;
                    cycles[i].Revs[0] = SrcData.cycles[i].Revs[0];
                    if ((iNoOfRevsPerCycle == 2) && (SrcData.cycles[i].Revs.Length == 2))       //Will check the source if length of revs is greater 1 if > 1 then it copies the source revs
                    {
                        cycles[i].Revs[1] = SrcData.cycles[i].Revs[1];
                    }
                }
                // The secondary channel settings are copied in full regardless of how many
                // revolutions were taken from the source.
                SecondaryMultiplier = SrcData.SecondaryMultiplier;
                SecondaryOffset = SrcData.SecondaryOffset;
                SecondaryDesc = SrcData.SecondaryDesc;
                SecondaryUnits = SrcData.SecondaryUnits;
                SampleSecondaryInput = SrcData.SampleSecondaryInput;
                secondaryMax = SrcData.secondaryMax;
                secondaryMin = SrcData.secondaryMin;
            }

            /// <summary>
            /// Same as CopyData but takes only revolution 0 of each cycle, leaving this object's
            /// second revolution untouched.
            /// </summary>
            public void CopyDataForOneRev(EngineData SrcData)
            {
                for (int i = 0; i < iNoOfCycles; i++)
                {
                    cycles[i].CycleParameters = SrcData.cycles[i].CycleParameters;
                    cycles[i].Revs[0] = SrcData.cycles[i].Revs[0];
                }
                SecondaryMultiplier = SrcData.SecondaryMultiplier;
                SecondaryOffset = SrcData.SecondaryOffset;
                SecondaryDesc = SrcData.SecondaryDesc;
                SecondaryUnits = SrcData.SecondaryUnits;
                SampleSecondaryInput = SrcData.SampleSecondaryInput;
                secondaryMax = SrcData.secondaryMax;
                secondaryMin = SrcData.secondaryMin;
            }

            public Cycle[] Cycles
            {
                get
                {
                    return cycles;
                }
                set
                {
                    cycles = value;
                }
            }

            public float SecondaryMultiplier
            {
                get
                {
                    return secondaryMultiplier;
                }
                set
                {
                    secondaryMultiplier = value;
                }
            }


            public float SecondaryOffset
            {
                get
                {
                    return secondaryOffset;
                }
                set
                {
                    secondaryOffset = value;
                }
            }


            public float SecondaryMax
            {
                get
                {
                    return secondaryMax;
                }
                set
                {
                    secondaryMax = value;
                }
            }


            public float SecondaryMin
            {
                get
                {
                    return secondaryMin;
                }
                set
                {
                    secondaryMin = value;
                }
            }


            public string SecondaryDesc
            {
                get
                {
                    return secondaryDesc;
                }
                set
                {
                    secondaryDesc = value;
                }
            }


            public string SecondaryUnits
            {
                get
                {
                    return secondaryUnits;
                }
                set
                {
                    secondaryUnits = value;
                }
            }

            public bool SampleSecondaryInput
            {
                get
                {
                    return sampleSecondaryInput;
                }
                set
                {
                    sampleSecondaryInput = value;
                }
            }

            /// <summary>
            /// Voltage holds the volts as read; SecondaryOffset and SecondaryMultiplier are applied when drawn.
            /// </summary>
            public void AddEngineDataReading(int iRevInCycle, int iCycleNumber, int index, float Pressure, float Secondary)
            {
                // Updates the reading object already allocated by the constructor, so Angle and
                // Volume stay as they were; indices outside the allocated ranges throw.
                AnglePressureVoltage tmp = cycles[iCycleNumber].Revs[iRevInCycle].Readings[index];
                tmp.Pressure = Pressure;
                tmp.Voltage = Secondary;
            }

            /// <summary>
            /// Also returns the Volume, which is only meaningful after CalculateVolume has filled
            /// it.
            /// </summary>
            public void GetEngineDataReading(int iRevInCycle, int iCycle, int index, out float Pressure, out float Volume, out float Secondary)
            {
                AnglePressureVoltage tmp = cycles[iCycle].Revs[iRevInCycle].Readings[index];
                Pressure = tmp.Pressure;
                Volume = tmp.Volume;
                Secondary = tmp.Voltage;
            }

            /// <summary>
            /// Computes cylinder volume per reading with slider-crank geometry. It fills cycle 0
            /// first, then copies those volumes to every other cycle and both revolutions.
            /// </summary>
            public void CalculateVolume(EngineParams eParams)
            {
                double dAngle, dCos, dRSin, dEffSOC, dforVol;
                float fClearanceVolume = 0.0f;
                //Work out the theoretical vol per reading
                for (int i = 0; i < iReadingsPerRev; i++)
                {
                    // This is the crank angle in radians. It runs from -π at index 0
                    // to 0 at index iReadingsPerRev/2 (top dead centre), matching the -180..179
                    // angles set in Revolution. The integer division means an odd count shifts the
                    // centre.
                    dAngle = (i - iReadingsPerRev / 2) * 2 * Math.PI / (double)iReadingsPerRev;
                    // Cosine and sine components of the crank pin position relative to the crank
                    // centre, in the same length units as CrankArmRadius.
                    dCos = eParams.CrankArmRadius * Math.Cos(dAngle);
                    dRSin = Math.Sin(dAngle) * eParams.CrankArmRadius;
                    // Distance from crank centre to the piston pin; dforVol is then how far the
                    // piston sits below its top position. At index 0 (angle -π), sin is 0 and cos
                    // is -1, so dforVol = 2 × radius, the full stroke; at index N/2 (angle 0),
                    // dforVol is 0.
                    dEffSOC = dCos + Math.Sqrt(Math.Pow((double)eParams.ConRodLength, 2.0) - Math.Pow(dRSin, 2.0));
                    dforVol = eParams.ConRodLength + (double)eParams.CrankArmRadius - dEffSOC;
                    // Piston area times displacement, divided by 1000. With the defaults at index
                    // 0: π × 51² / 4 ≈ 2042.8, times 38 ≈ 77627, giving ≈ 77.63.
                    cycles[0].Revs[0].Readings[i].Volume = (float)(Math.PI * Math.Pow((double)(eParams.EngineBore), 2.0) / 4.0 * dforVol) / 1000.0f;

                    // Index 0 is the first iteration, so swept volume and clearance are set before
                    // any clearance is added. With the defaults, clearance = 77.63 / (6.5 − 1) ≈
                    // 14.11, giving ≈ 91.74 at index 0 and ≈ 14.11 at top centre.
                    if (i == 0)
                    {
                        fSweptVolume = cycles[0].Revs[0].Readings[0].Volume;
                        fClearanceVolume = fSweptVolume / (eParams.CompressionRatio - 1.0f);
                    }

                    cycles[0].Revs[0].Readings[i].Volume = (cycles[0].Revs[0].Readings[i].Volume) + fClearanceVolume;
                    // Revolution 1 gets identical volumes, so this method needs two revolutions
                    // per cycle.
                    cycles[0].Revs[1].Readings[i].Volume = cycles[0].Revs[0].Readings[i].Volume;
                }
                //Now copy the same across all cycles.
                for (int j = 1; j < iNoOfCycles; j++)
                {
                    // Cycle 0 was filled above, so the copy starts at cycle 1; with a single cycle
                    // nothing further happens.
                    for (int i = 0; i < iReadingsPerRev; i++)
                    {
                        cycles[j].Revs[0].Readings[i].Volume = cycles[0].Revs[0].Readings[i].Volume;
                        cycles[j].Revs[1].Readings[i].Volume = cycles[0].Revs[1].Readings[i].Volume;
                    }
                }
            }

            /// <summary>
            /// Looks only at the pressures of cycle 0, revolution 0. Any non-zero reading makes it
            /// false; with no readings per revolution it returns true.
            /// </summary>
            public bool DataEmpty
            {
                get
                {
                    bool bEmpty = true;
                    for (int i = 0; i < iReadingsPerRev; i++)
                    {
                        if (cycles[0].Revs[0].Readings[i].Pressure != 0.0f)
                        {
                            bEmpty = false;
                            break;
                        }
                    }
                    return bEmpty;
                }
            }

            /// <summary>
            /// Clears pressure, voltage and cycle parameters for both revolutions of cycle 0 but
            /// keeps angles and volumes, so CalculateVolume need not be rerun.
            /// </summary>
            public void EmptyOutCycle1()
            {
                for (int i = 0; i < iReadingsPerRev; i++)
                {
                    AnglePressureVoltage tmp = cycles[0].Revs[0].Readings[i];
                    tmp.Pressure = 0.0f;
                    tmp.Voltage = 0.0f;
                    AnglePressureVoltage tmp2 = cycles[0].Revs[1].Readings[i];
                    tmp2.Pressure = 0.0f;
                    tmp2.Voltage = 0.0f;
                }
                cycles[0].CycleParameters.Speed = 0.0f;
                cycles[0].CycleParameters.IMEP = 0.0f;
                cycles[0].CycleParameters.IndicatedPower = 0.0f;
            }

            /// <summary>
            /// Integrates the pressure-volume loop strip by strip. Each first-half reading is
            /// paired with its mirror in the second half; the two have equal volume because the
            /// crank angles are equal and opposite.
            /// </summary>
            public void CalculateIMEP(EngineParams eParams, int iCycleNo)
            {
                double fPressure, fPressure2, dPressureDif;
                double fVolume;
                double dTotalWork = 0.0;

                // Diesel falls through to two revolutions like fourStroke.
                int iRev = 2;
                if (eParams.EngType == EngineType.twoStroke)
                { iRev = 1; }

                for (int j = 0; j < iRev; j++)
                {
                    // Edge strip between readings 0 and 1, counted as a triangle: volume step
                    // times half the pressure difference.
                    fVolume = Math.Abs(cycles[iCycleNo].Revs[j].Readings[1].Volume - cycles[iCycleNo].Revs[j].Readings[0].Volume);
                    fPressure = Math.Abs(cycles[iCycleNo].Revs[j].Readings[0].Pressure) - Math.Abs(cycles[iCycleNo].Revs[j].Readings[1].Pressure);
                    dTotalWork += (fVolume * fPressure) / 2;

                    // Covers strips from index 1 up to N/2−1; the three readings around top centre
                    // are handled separately after the loop.
                    for (int i = 1; i < (iReadingsPerRev / 2) - 1; i++)
                    {
                        AnglePressureVoltage reading = cycles[iCycleNo].Revs[j].Readings[i];
                        AnglePressureVoltage nextReading = cycles[iCycleNo].Revs[j].Readings[i + 1];

                        // For non-negative pressures this yields the strip's mean pressure:
                        // readings 10 and 14 give a half-difference of 2, so fPressure2 = 12.
                        fPressure = Math.Abs((Math.Abs(reading.Pressure) - Math.Abs(nextReading.Pressure)) / 2.0f);
                        if (nextReading.Pressure > reading.Pressure)
                        {
                            fPressure2 = reading.Pressure + fPressure;
                        }
                        else
                        {
                            fPressure2 = reading.Pressure - fPressure;
                        }
                        // Index N−i sits at the mirrored crank angle of index i, so both share one
                        // volume step and their pressures bound the same strip of the loop.
                        AnglePressureVoltage mirror = cycles[iCycleNo].Revs[j].Readings[iReadingsPerRev - i];
                        AnglePressureVoltage nextMirror = cycles[iCycleNo].Revs[j].Readings[iReadingsPerRev - 1 - i];

                        dPressureDif = Math.Abs((Math.Abs(mirror.Pressure) - Math.Abs(nextMirror.Pressure)) / 2.0f);
                        if (nextMirror.Pressure > mirror.Pressure)
                        {
                            dPressureDif = mirror.Pressure + dPressureDif;
                        }
                        else
                        {
                            dPressureDif = mirror.Pressure - dPressureDif;
                        }
                        fVolume = Math.Abs(nextReading.Volume - reading.Volume);
                        // Mean pressure of the mirrored side minus that of the first side, times
                        // the strip width, adds that strip's enclosed work; the sign follows which
                        // side is higher.
                        dTotalWork += (dPressureDif - fPressure2) * fVolume;
                    }
                    //Compression Phase - Previous Reading := Reading[(iReadingsPerRev/2)-1]
                    //Current Reading := Reading[(iReadingsPerRev/2)]

                    AnglePressureVoltage tdc = cycles[iCycleNo].Revs[j].Readings[iReadingsPerRev / 2];
                    // Triangles either side of top centre (index N/2) close the loop where the two
                    // sides meet.
                    AnglePressureVoltage beforeTdc = cycles[iCycleNo].Revs[j].Readings[(iReadingsPerRev / 2) - 1];

                    fVolume = Math.Abs(tdc.Volume - beforeTdc.Volume);
                    fPressure = tdc.Pressure - beforeTdc.Pressure;
                    dTotalWork += (fVolume * fPressure) / 2;

                    //Expansion Phase - Previous Reading := Reading[(iReadingsPerRev/2)+1]
                    //Current Reading := Reading[(iReadingsPerRev/2)]
                    fPressure = Cycles[iCycleNo].Revs[j].Readings[(iReadingsPerRev / 2) + 1].Pressure - tdc.Pressure;
                    // Reuses the volume step from the compression triangle, since volumes are
                    // symmetric about top centre.
                    dTotalWork += (fVolume * fPressure) / 2;
                }

                // IMEP is total work divided by swept volume. Power scales work by speed and
                // divides by 60000 × revolutions: work 100 at speed 3000 over 2 revolutions gives
                // 100 × 0.1 × 3000 / 120000 = 0.25.
                cycles[iCycleNo].CycleParameters.IMEP = (float)(dTotalWork / fSweptVolume);
                cycles[iCycleNo].CycleParameters.IndicatedPower = (float)((dTotalWork * 0.1 * (double)cycles[iCycleNo].CycleParameters.Speed) / (60000 * iRev));

            }

            /// <summary>
            /// Ensures revolution 0 of each cycle holds the revolution with the higher pressure at
            /// index N/2. Pressures and voltages are swapped reading by reading, while angles and
            /// volumes stay in place.
            /// </summary>
            public void SwapCurvesIfRequired()
            {
                float fSwap;
                for (int j = 0; j < this.iNoOfCycles; j++)
                {
                    // Equal pressures do not trigger a swap.
                    if (cycles[j].Revs[1].Readings[iReadingsPerRev / 2].Pressure > cycles[j].Revs[0].Readings[iReadingsPerRev / 2].Pressure)
                    {
                        for (int i = 0; i < iReadingsPerRev; i++)
                        {
                            AnglePressureVoltage first = cycles[j].Revs[0].Readings[i];
                            AnglePressureVoltage second = cycles[j].Revs[1].Readings[i];

                            fSwap = first.Pressure;
                            first.Pressure = second.Pressure;
                            second.Pressure = fSwap;

                            fSwap = first.Voltage;
                            first.Voltage = second.Voltage;
                            second.Voltage = fSwap;
                        }
                    }
                }
            }
        }
    }
}
