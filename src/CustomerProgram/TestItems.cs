/*
 * Runs a device through a set of tester flows. TEST_START preloads the patterns listed in the
 * Global table. The FLOW_ methods power VCC and VREF on DPS channels, park or connect IO pins, run
 * a pattern named by the flow's arguments, read DPS or PPMU values and pass them to
 * Site.Result.TestLimit. Relay and instrument settings are not restored by every flow, so each
 * flow sets up the states it reads from. Readings taken in separate relay states are joined by
 * MergePinsData_AllPins before limiting, and most flows stop once no site is active. FLOW_FUNC
 * passes a captured ramp to DAC_Static_DSP, which uses DSPWave and a least-squares line to get
 * per-site INL and DNL in LSB.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Site;
using Current;
using App;
using System.Data;

using CommonLib;
using PinsDataLib;
using Site.Models;
using System.IO;
using System.Threading.Tasks;

namespace CustomerProgram
{
    public class TestItems
    {
        #region Static variables definition
        //==============================================================
        //                     Static variables definition
        //==============================================================
        const string VCC = "VCC";
        const string VREF = "VREF";
        /// <summary>
        /// Comma-separated pin list that the PPMU calls take as one group. Flows disconnect these
        /// pins and gate them off before running a pattern, and the CC flows first set them to 0 V.
        /// </summary>
        const string pinname = "LDO_O,DOUT,CKOUT";
        /// <summary>
        /// Holds the same six pin names as the literal list passed to TemplatePpmu.OS in FLOW_OS.
        /// FLOW_IST_CC and FLOW_VREF disconnect this group on the digital side before measuring.
        /// </summary>
        const string IO = "DOUT,SYNC,SCK,CKOUT,LDO_O,DIN";
        /// <summary>
        /// Relay group names that the flows always switch as a set of three; the on/off combination
        /// chooses which VOUT channel set a DPS read sees. Off/off/off goes with VOUT_DPS_1ST,
        /// off/on/on with VOUT_DPS_2ND, on/off/off with the third set, and on/on/on with
        /// VOUT_DPS_4TH.
        /// </summary>
        const string K_VOUT_Group1 = "K_VOUT_Group1";
        const string K_VOUT_Group2 = "K_VOUT_Group2";
        const string K_VOUT_Group3 = "K_VOUT_Group3";
        /// <summary>
        /// Within this class only K15 is read from these constants. In the GetDPSVoltage_VOUT_Group
        /// methods, the parameters named K1, K2 and K3 hide the constants of the same names.
        /// </summary>
        const string K0 = "K0";
        const string K1 = "K1";
        const string K2 = "K2";
        const string K3 = "K3";
        const string K4 = "K4";
        const string K5 = "K5";
        const string K6 = "K6";
        const string K7 = "K7";
        const string K8 = "K8";
        const string K9 = "K9";
        const string K10 = "K10";
        const string K11 = "K11";
        const string K12 = "K12";
        const string K13 = "K13";
        const string K14 = "K14";
        const string K15 = "K15";
        const string K16 = "K16";
        const string K17 = "K17";
        #endregion



        #region Functions for Site allocation and results

        /// <summary>
        /// Thin wrapper over a double array, used by the INL/DNL code. Every wave operation
        /// allocates and returns a new DSPWave and leaves the source untouched. A wave changes only
        /// when code assigns to Data or writes into the array it holds.
        /// </summary>
        public class DSPWave
        {
            /// <summary>
            /// Starts with an empty array rather than null, so SampleSize, CalcSum and the min/max
            /// properties work on a fresh wave and report 0 samples.
            /// </summary>
            public DSPWave() { Data = new double[0]; }
            public int SampleSize { get { return Data.Length; } }
            public double[] Data { get; set; }

            /// <summary>
            /// Plain array read; an index outside 0..SampleSize-1 throws IndexOutOfRangeException.
            /// </summary>
            public double ElementLite(int index)
            {
                return this.Data[index];
            }

            /// <summary>
            /// Ignores this wave's Data and builds an arithmetic sequence of size values:
            /// CreateRamp(1, 0.5, 4) gives 1, 1.5, 2, 2.5. Callers use it both for the abscissa of
            /// the line fit and for the ideal line.
            /// </summary>
            public double[] CreateRamp(double initialValue, double increment, int size)
            {
                double[] __wave = new double[size];
                for (int m = 0; m < size; m++) { __wave[m] = initialValue + m * increment; }
                return __wave;
            }

            /// <summary>
            /// Returns 0 for an empty wave.
            /// </summary>
            public double CalcSum()
            {
                double __sum = 0;
                for (int m = 0; m < this.SampleSize; m++) { __sum += this.Data[m]; }
                return __sum;
            }

            /// <summary>
            /// Scans up from a sentinel of -9.9E37, so an empty wave returns -9.9E37 instead of
            /// throwing. For samples 0.2, -1 and 0.7 the result is 0.7.
            /// </summary>
            public double CalcMaximumValue
            {
                get
                {
                    double max = -9.9E37;
                    for (int m = 0; m < this.SampleSize; m++)
                    {
                        if (max < this.Data[m]) max = this.Data[m];
                    }
                    return max;
                }
            }

            /// <summary>
            /// Mirror of CalcMaximumValue, starting from +9.9E37; an empty wave returns that value.
            /// </summary>
            public double CalcMinimumValue
            {
                get
                {
                    double min = 9.9E37;
                    for (int m = 0; m < this.SampleSize; m++)
                    {
                        if (min > this.Data[m]) min = this.Data[m];
                    }
                    return min;
                }
            }

            /// <summary>
            /// Element-wise square into a new wave of the same length; DAC_Best_Fit_Line sums it
            /// for the t² term.
            /// </summary>
            public DSPWave Square
            {
                get
                {
                    DSPWave __wave = new DSPWave();
                    double[] w1 = new double[this.SampleSize];
                    for (int m = 0; m < this.SampleSize; m++)
                    {
                        w1[m] = this.Data[m] * this.Data[m];
                    }
                    __wave.Data = w1;
                    return __wave;
                }
            }

            /// <summary>
            /// The result length follows this wave. The subtrahend must have at least as many
            /// samples or the loop throws, and any extra samples in it are ignored. Example: {3, 5}
            /// minus {1, 1, 9} gives {2, 4}.
            /// </summary>
            public DSPWave Subtract(DSPWave Subtrahend)
            {
                DSPWave __wave = new DSPWave();
                double[] w1 = new double[this.SampleSize];
                for (int m = 0; m < this.SampleSize; m++)
                {
                    w1[m] = this.Data[m] - Subtrahend.Data[m];
                }
                __wave.Data = w1;
                return __wave;
            }

            /// <summary>
            /// Element-wise product with the same length rule as Subtract; DAC_Best_Fit_Line uses
            /// it to form the t·v terms of the least-squares sums.
            /// </summary>
            public DSPWave Multiply(DSPWave multiplier)
            {
                DSPWave __wave = new DSPWave();
                double[] w1 = new double[this.SampleSize];
                for (int m = 0; m < this.SampleSize; m++)
                {
                    w1[m] = this.Data[m] * multiplier.Data[m];
                }
                __wave.Data = w1;
                return __wave;
            }

            /// <summary>
            /// Absolute value of each sample. It is applied before Divide and CalcMaximumValue so
            /// that negative and positive errors count alike.
            /// </summary>
            public DSPWave Abs
            {
                get
                {
                    DSPWave __wave = new DSPWave();
                    double[] w1 = new double[this.SampleSize];
                    for (int m = 0; m < this.SampleSize; m++)
                    {
                        w1[m] = Math.Abs(this.Data[m]);
                    }
                    __wave.Data = w1;
                    return __wave;
                }
            }

            /// <summary>
            /// Divides every sample by lsb. Because this is double arithmetic, an lsb of 0 yields
            /// infinities or NaN rather than an exception, so the span lsb comes from must be
            /// non-zero.
            /// </summary>
            public DSPWave Divide(double lsb)
            {
                DSPWave __wave = new DSPWave();
                double[] w1 = new double[this.SampleSize];
                for (int m = 0; m < this.SampleSize; m++)
                {
                    w1[m] = this.Data[m] / lsb;
                }
                __wave.Data = w1;
                return __wave;
            }

            /// <summary>
            /// Copies a window that starts at offset; a size of -1 means up to the end of the wave.
            /// Example: on 4096 samples, Select(50, 4000) copies indices 50 through 4049. If offset
            /// + size runs past the end, it throws IndexOutOfRangeException.
            /// </summary>
            public DSPWave Select(int offset, int size)
            {
                DSPWave __wave = new DSPWave();
                double[] w1;
                if (size == -1) { w1 = new double[this.SampleSize - offset]; }
                else { w1 = new double[size]; }
                for (int m = 0; m < w1.Length; m++) { w1[m] = this.Data[m + offset]; }
                __wave.Data = w1;
                return __wave;
            }

            /// <summary>
            /// Forward difference: n samples give n-1 values, element m being Data[m+1] - Data[m],
            /// so {1, 4, 6} gives {3, 2}. An empty wave asks for an array of length -1 and throws
            /// OverflowException.
            /// </summary>
            public DSPWave Differentiate
            {
                get
                {
                    DSPWave __wave = new DSPWave();
                    double[] w1 = new double[this.SampleSize - 1];
                    for (int m = 0; m < w1.Length; m++)
                    {
                        w1[m] = this.Data[m + 1] - this.Data[m];
                    }
                    __wave.Data = w1;
                    return __wave;
                }
            }
        }

        /// <summary>
        /// Powers the two UDB 5 V rails, then loads every pattern named in the PatternFile column
        /// of the Global table from the program's Patterns folder. It waits 200 and returns PASS.
        /// Rows with a null name are skipped. A name with no file throws, the catch turns that into
        /// FAIL without a message, and the patterns after it are not loaded.
        /// </summary>
        public TEST TEST_START()
        {
            try
            {
                Ins.UDB.UDB.Power._5VA.On();
                Ins.UDB.UDB.Power._5VB.On();

                string[] patName = Customerdata.GlobalTables["Global"].AsEnumerable().Select(c => c.Field<string>("PatternFile")).ToArray(); // 格式与覆盖测试用到的模式名声明方式不同，仅用于预加载pattern，程序中无其他用途
                foreach (string m in patName)
                {
                    if (m != null)
                    {
                        // Example: a PatternFile value of func.pat resolves to func.pat inside the
                        // Patterns folder under TestProgramDirectory.
                        string _patternPath = Path.Combine(Customerdata.TestProgramDirectory, "Patterns", m);
                        if (File.Exists(_patternPath)) { Ins.IO.Digital.Patterns(_patternPath).Load(); }
                        else { throw new Exception("Wrong : Pattern file " + m + " didn't exist."); }; // 加载模式失败报错提示
                    }
                };
                Site.Hardware.Hardware.Wait(200);

                return TEST.PASS;
            }
            catch (Exception ex)
            {
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Does no work and returns PASS, as FLOW_START and FLOW_END below also do.
        /// </summary>
        public TEST TEST_END()
        {
            try
            {
                return TEST.PASS;
            }
            catch (Exception ex)
            {
                return TEST.FAIL;
            }
        }

        public TEST FLOW_START()
        {
            try
            {
                return TEST.PASS;
            }
            catch (Exception ex)
            {
                return TEST.FAIL;
            }
        }


        public TEST FLOW_END()
        {
            try
            {
                return TEST.PASS;
            }
            catch (Exception ex)
            {
                return TEST.FAIL;
            }
        }
        #endregion


        #region 通用函数
        /// <summary>
        /// 执行Pattern，获取执行结果（是否Pass）
        /// </summary>
        /// <param name="patternName">Pattern名</param>
        /// <param name="patResult">用于记录Pattern执行结果，True：Pass False：Fail</param>
        /// <param name="printFailVectors">是否打印Fail向量信息</param>
        private void RunPattern(string patternName, out SiteDouble patResult, bool printFailVectors = false, long printMaxLine = 0)
        {
            // A new result is created first, so patResult is never null.
            patResult = new SiteDouble();

            try
            {
                // Run, HaltWait(30000) and GetResult are called in that order on the same pattern
                // name, so the pass/fail result is read only after the wait step. Fail vectors are
                // printed only when the caller asks, up to printMaxLine lines.
                Ins.IO.Digital.Patterns(patternName).Run();
                Ins.IO.Digital.Patterns(patternName).HaltWait(30000);
                Ins.IO.Digital.Patterns(patternName).GetResult(ref patResult, printFailVectors, printMaxLine);
            }
            catch (Exception ex)
            {
                // Shows a modal message box, which holds the flow until an operator closes it,
                // then rethrows. The calling flow's own catch then returns FAIL, so that flow
                // stops at the failed pattern.
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                throw;
            }
        }
        #endregion

        #region Common item
        /// <summary>
        /// 测试DPS的电压值
        /// </summary>
        /// <param name="relayPin">开关阵列PIN</param>
        /// <param name="miPins">DPS MI模式管脚</param>
        /// <param name="measVoltage">量测电压</param>
        /// <param name="count">量测平均数</param>
        private void GetDpsVoltage(string relayPin, string miPins, out PinsData measVoltage, int count = 8)
        {
            // Assigned before the try so the out value is always set; if any hardware call throws,
            // the caller gets this empty PinsData.
            measVoltage = new PinsData();

            try
            {
                // Fixed sequence: close relayPin, connect and gate the miPins DPS, settle 2, take
                // count readings through GetResult, then undo the gate, the connection and the
                // relay in reverse order. The relay is released on each call, which lets FLOW_OS
                // and the VREF flows step through K18 to K24 one at a time.
                Ins.UDB.UDB.Pins(relayPin).On();
                Ins.Dps.Dps.Pins(miPins).Connect();
                Ins.Dps.Dps.Pins(miPins).Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(miPins).GetResult(ref measVoltage, count, 0, 10);
                Ins.Dps.Dps.Pins(miPins).Gate.Off();
                Ins.Dps.Dps.Pins(miPins).Disconnect();
                Ins.UDB.UDB.Pins(relayPin).Off();
            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed. The caller carries on with the empty
                // PinsData, and every step after the failing call is skipped, including switching
                // the relay off.
                MessageBox.Show("Exception occurred in GetDPSCurrent_SerialTest function:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Same call sequence, waits and count as GetDpsVoltage; only the name and the out
        /// parameter differ. Whether a voltage or a current comes back therefore depends on how the
        /// caller set up the DPS pins beforehand.
        /// </summary>
        private void GetDpsCurrent(string relayPin, string miPins, out PinsData measCurrent, int count = 8)
        {
            measCurrent = new PinsData();

            try
            {
                Ins.UDB.UDB.Pins(relayPin).On();
                Ins.Dps.Dps.Pins(miPins).Connect();
                Ins.Dps.Dps.Pins(miPins).Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(miPins).GetResult(ref measCurrent, count, 0, 10);
                Ins.Dps.Dps.Pins(miPins).Gate.Off();
                Ins.Dps.Dps.Pins(miPins).Disconnect();
                Ins.UDB.UDB.Pins(relayPin).Off();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in GetDPSCurrent_SerialTest function:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Concatenates the pin items of several PinsData results, in list order, into one result,
        /// so a single TestLimit call covers readings taken in different relay states. Example:
        /// inputs holding 4, 2 and 1 pins give a Count of 7, with items in the order the inputs
        /// were added.
        /// </summary>
        private void MergePinsData_AllPins(List<PinsData> pinsDataList, out PinsData pinsData_AllPins)
        {
            pinsData_AllPins = new PinsData();
            try
            {
                // The first pass sums the Count values so that the merged array can be sized once.
                long totalCount = 0;
                for (int i = 0; i < pinsDataList.Count; i++)
                {
                    totalCount = totalCount + pinsDataList[i].Count;
                }
                // The site list comes only from the first entry, so all entries are expected to
                // cover the same sites in the same order. An empty list throws here; the catch
                // shows a message and the out value stays an empty PinsData.
                long[] site = pinsDataList[0].Site;
                PinData[] allPins = new PinData[totalCount];
                int cnt = 0;
                for (int i = 0; i < pinsDataList.Count; i++)
                {
                    for (int j = 0; j < pinsDataList[i].Count; j++)
                    {
                        // Each field is copied only when it is non-null, so a field missing in the
                        // source leaves the merged slot at its default.
                        if (pinsDataList[i].Item[j].Name != null) allPins[cnt].Name = pinsDataList[i].Item[j].Name;
                        if (pinsDataList[i].Item[j].Channel != null) allPins[cnt].Channel = pinsDataList[i].Item[j].Channel;
                        if (pinsDataList[i].Item[j].SiteValue != null) allPins[cnt].SiteValue = pinsDataList[i].Item[j].SiteValue;
                        if (pinsDataList[i].Item[j].intListSiteValue != null) allPins[cnt].intListSiteValue = pinsDataList[i].Item[j].intListSiteValue;
                        if (pinsDataList[i].Item[j].doubleListSiteValue != null) allPins[cnt].doubleListSiteValue = pinsDataList[i].Item[j].doubleListSiteValue;
                        cnt++;
                    }
                }
                pinsData_AllPins.Item = allPins;
                pinsData_AllPins.Site = site;
                pinsData_AllPins.Count = totalCount;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in MergePinsData_AllPins function:\r\n" + ex.Message);
            }
        }
        #endregion

        #region FLOW_OS
        /// <summary>
        /// Open/short and related checks with no pattern. First a PPMU OS test runs on the six IO
        /// pins and then on VOUT_IO, each bracketed by applying and resetting VCC. Next comes a
        /// read on VCC forced to -2 V with a 200 µA clamp. Last, VREF gets the same setup, followed
        /// by per-pin reads of VREF1 to VREFS through relays K18 to K24. Each block is limited
        /// before the next starts.
        /// </summary>
        public TEST FLOW_OS()
        {
            try
            {
                // VCC: open vectors short
                App.Template.TemplateDps.ApplyVoltage(VCC, 0, 0.5, 3, RelayMode.FVMIClamp);
                // The literal pin list equals the IO constant. The result arrives as a new
                // PinsData through the out parameter and is limited right after VCC is reset.
                App.Template.TemplatePpmu.OS("DOUT,SYNC,SCK,CKOUT,LDO_O,DIN", Customerdata.Force, out PinsData VCC_OPEN_SHORT, 4, -1.5, 2);
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                Site.Result.TestLimit(VCC_OPEN_SHORT, 0, 0, 0, "");
                // When TestLimit has left no active site, the flow returns at once and skips every
                // later block. The return value stays PASS on this path, so per-site outcomes come
                // from what TestLimit recorded, not from this value. The same check follows each
                // limit in the flows below.
                if (Current.SitesInfo.ActiveSites.Count == 0) { return TEST.PASS; }

                //VOUT: open vectors short
                App.Template.TemplateDps.ApplyVoltage(VCC, 0, 0.5, 3, RelayMode.FVMIClamp);
                App.Template.TemplatePpmu.OS("VOUT_IO", Customerdata.Force, out PinsData VOUT_OPEN_SHORT, 0, -1.5, 2);
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                Site.Result.TestLimit(VOUT_OPEN_SHORT, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0) { return TEST.PASS; }

                //IVCC
                double forceCurrent = 200e-6;
                Ins.Dps.Dps.Pins(VCC).CurrentRange._250uA();
                Ins.Dps.Dps.Pins(VCC).CurrentClamp(forceCurrent, -forceCurrent);
                // The voltage is set before the gate and the connection, and the mode is switched
                // to FVMV last. The 100 wait that follows is the longest settle in this flow and
                // precedes the eight-sample read.
                Ins.Dps.Dps.Pins(VCC).SetVoltage(-2);
                Ins.Dps.Dps.Pins(VCC).Gate.On();
                Ins.Dps.Dps.Pins(VCC).Connect();
                Ins.Dps.Dps.Pins(VCC).Mode.FVMV();

                Site.Hardware.Hardware.Wait(100);
                PinsData I_VCC = new PinsData();
                Ins.Dps.Dps.Pins(VCC).GetResult(ref I_VCC, 8, 0, 10);
                Site.Result.TestLimit(I_VCC, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0) { return TEST.PASS; }

                //IVREF
                Ins.Dps.Dps.Pins(VREF).CurrentRange._250uA();
                Ins.Dps.Dps.Pins(VREF).CurrentClamp(forceCurrent, -forceCurrent);
                Ins.Dps.Dps.Pins(VREF).SetVoltage(-2);
                Ins.Dps.Dps.Pins(VREF).Gate.On();
                Ins.Dps.Dps.Pins(VREF).Connect();
                Ins.Dps.Dps.Pins(VREF).Mode.FVMV();

                List<PinsData> GetMeasVoltage_List = new List<PinsData>();

                // All seven relays are opened first. Each GetDpsVoltage call below closes and
                // reopens its own relay, so only one relay is closed during each read.
                Ins.UDB.UDB.Pins("K18,K19,K20,K21,K22,K23,K24").Off();
                GetDpsVoltage("K18", "VREF1", out PinsData measVoltage_0);
                GetMeasVoltage_List.Add(measVoltage_0);

                GetDpsVoltage("K19", "VREF2", out PinsData measVoltage_1);
                GetMeasVoltage_List.Add(measVoltage_1);

                GetDpsVoltage("K20", "VREF3", out PinsData measVoltage_2);
                GetMeasVoltage_List.Add(measVoltage_2);

                GetDpsVoltage("K21", "VREF4", out PinsData measVoltage_3);
                GetMeasVoltage_List.Add(measVoltage_3);

                GetDpsVoltage("K22", "VREF5", out PinsData measVoltage_4);
                GetMeasVoltage_List.Add(measVoltage_4);

                GetDpsVoltage("K23", "VREF6", out PinsData measVoltage_5);
                GetMeasVoltage_List.Add(measVoltage_5);

                GetDpsVoltage("K24", "VREFS", out PinsData measVoltage_6);
                GetMeasVoltage_List.Add(measVoltage_6);

                // Merged in the order VREF1 to VREF6 and then VREFS, giving one PinsData for a
                // single limit call.
                MergePinsData_AllPins(GetMeasVoltage_List, out PinsData IVREF);
                Site.Result.TestLimit(IVREF, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0) { return TEST.PASS; }

                return TEST.PASS;
            }
            catch (System.Exception ex)
            {
                // Any exception shows a modal message box and returns FAIL; most flows in this
                // class use this same message text.
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }
        #endregion

        #region FLOW_IN
        /// <summary>
        /// Supply-current check at 3.3 V. VCC and VREF are applied, K_REF is closed, the PPMU pins
        /// are set to 0 V and released, and VOUT_DPS is put in high impedance and connected. The
        /// pattern named by the first argument then runs and the VCC DPS reading is limited.
        /// Afterwards VCC, VREF and VOUT_DPS are switched off, while K_REF is left closed.
        /// </summary>
        public TEST FLOW_IN_CC1()
        {
            try
            {
                App.Template.TemplateDps.ApplyVoltage(VCC, 3.3, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 3.3, 0.0025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").On();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).SetVoltage(0);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                // VOUT_DPS is disconnected before its mode changes to high impedance and is only
                // then reconnected and gated, so the mode switch happens with the pin off the
                // device.
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                // The pattern name comes from the flow's first argument; this call prints up to 10
                // failing vectors.
                string patInIccTest = Customerdata.Arg[0].ParamValue;
                RunPattern(patInIccTest, out SiteDouble patInIccResult, true, 10);
                PinsData __IccValue = new PinsData();
                // No count is given, so the instrument's default read applies; the reading is
                // taken after RunPattern has returned.
                Ins.Dps.Dps.Pins(VCC).GetResult(ref __IccValue);
                Site.Result.TestLimit(__IccValue, 0, 0, 0, "");
                // An early return here leaves VCC, VREF and VOUT_DPS powered and connected,
                // because the shut-down steps below are skipped.
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                Site.Hardware.Hardware.Wait(2);

                // Each supply is brought to 0 V before it is disconnected and its gate is turned
                // off.
                Ins.Dps.Dps.Pins(VCC).SetVoltage(0);
                Ins.Dps.Dps.Pins(VCC).Disconnect();
                Ins.Dps.Dps.Pins(VCC).Gate.Off();
                Ins.Dps.Dps.Pins(VREF).SetVoltage(0);
                Ins.Dps.Dps.Pins(VREF).Disconnect();
                Ins.Dps.Dps.Pins(VREF).Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();

                return TEST.PASS;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Same sequence as FLOW_IN_CC1 but at 5 V, with 0.025 instead of 0.0025 as the third VREF
        /// template argument. Also, K_REF is closed before VREF is applied and is opened again at
        /// the end.
        /// </summary>
        public TEST FLOW_IN_CC2()
        {
            try
            {
                #region  供电为5V
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                Ins.UDB.UDB.Pins("K_REF").On();
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).SetVoltage(0);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                string patInIccTest = Customerdata.Arg[0].ParamValue;
                RunPattern(patInIccTest, out SiteDouble patInIccResult, true, 10);
                PinsData __IccValue = new PinsData();
                Ins.Dps.Dps.Pins(VCC).GetResult(ref __IccValue);
                Site.Result.TestLimit(__IccValue, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                Site.Hardware.Hardware.Wait(2);

                Ins.Dps.Dps.Pins(VCC).SetVoltage(0);
                Ins.Dps.Dps.Pins(VCC).Disconnect();
                Ins.Dps.Dps.Pins(VCC).Gate.Off();
                Ins.Dps.Dps.Pins(VREF).SetVoltage(0);
                Ins.Dps.Dps.Pins(VREF).Disconnect();
                Ins.Dps.Dps.Pins(VREF).Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();
                Ins.UDB.UDB.Pins("K_REF").Off();

                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();

                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// VREF pin currents at 3.3 V with K_REF open. After the supplies and pins are set and the
        /// first-argument pattern runs, GetDpsCurrent reads VREF1 to VREF4, then VREF5 and VREF6,
        /// then VREFS. Each set is limited separately, with an early return after each. Nothing is
        /// switched off at the end.
        /// </summary>
        public TEST FLOW_IN_VREF1()
        {
            try
            {
                #region  VREF1
                App.Template.TemplateDps.ApplyVoltage(VCC, 3.3, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 3.3, 0.025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").Off();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                // VOUT_DPS gets FVMI, the 250 µA range and a ±250 µA clamp, and is then
                // disconnected and gated off, so it keeps this setup but is not attached during
                // the reads.
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.FVMI();
                Ins.Dps.Dps.Pins("VOUT_DPS").CurrentRange._250uA();
                Ins.Dps.Dps.Pins("VOUT_DPS").CurrentClamp(250e-6, -250e-6);
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);

                string patWccTest = Customerdata.Arg[0].ParamValue;
                RunPattern(patWccTest, out SiteDouble patWccResult, true, 10);
                Site.Hardware.Hardware.Wait(2);

                // One list per merged limit group: VREF1 to VREF4 go in the first, VREF5 and VREF6
                // in the second.
                List<PinsData> GetMeasCurrent_VREF = new List<PinsData>();
                List<PinsData> GetMeasCurrent_VREF_1 = new List<PinsData>();

                GetDpsCurrent("K18", "VREF1", out PinsData measCurrent_0);
                GetMeasCurrent_VREF.Add(measCurrent_0);
                GetDpsCurrent("K19", "VREF2", out PinsData measCurrent_1);
                GetMeasCurrent_VREF.Add(measCurrent_1);
                GetDpsCurrent("K20", "VREF3", out PinsData measCurrent_2);
                GetMeasCurrent_VREF.Add(measCurrent_2);
                GetDpsCurrent("K21", "VREF4", out PinsData measCurrent_3);
                GetMeasCurrent_VREF.Add(measCurrent_3);
                Site.Hardware.Hardware.Wait(2);

                MergePinsData_AllPins(GetMeasCurrent_VREF, out PinsData ivrefValue1);
                Site.Result.TestLimit(ivrefValue1, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                GetDpsCurrent("K22", "VREF5", out PinsData measCurrent_4);
                GetMeasCurrent_VREF_1.Add(measCurrent_4);
                GetDpsCurrent("K23", "VREF6", out PinsData measCurrent_5);
                GetMeasCurrent_VREF_1.Add(measCurrent_5);
                Site.Hardware.Hardware.Wait(2);

                MergePinsData_AllPins(GetMeasCurrent_VREF_1, out PinsData ivrefValue2);
                Site.Result.TestLimit(ivrefValue2, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                // VREFS is a single read, so it goes to TestLimit without a merge.
                GetDpsCurrent("K24", "VREFS", out PinsData ivrefValue3);
                Site.Result.TestLimit(ivrefValue3, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Same as FLOW_IN_VREF1 but at 5 V. When any site remains, VCC and VREF are reset and
        /// K_REF is opened at the end.
        /// </summary>
        public TEST FLOW_IN_VREF2()
        {
            try
            {
                #region VREF2
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").Off();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.FVMI();
                Ins.Dps.Dps.Pins("VOUT_DPS").CurrentRange._250uA();
                Ins.Dps.Dps.Pins("VOUT_DPS").CurrentClamp(250e-6, -250e-6);
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                string patWccTest = Customerdata.Arg[0].ParamValue;
                RunPattern(patWccTest, out SiteDouble patWccResult, true, 10);
                Site.Hardware.Hardware.Wait(2);

                List<PinsData> GetMeasCurrent_VREF = new List<PinsData>();
                List<PinsData> GetMeasCurrent_VREF_1 = new List<PinsData>();

                GetDpsCurrent("K18", "VREF1", out PinsData measCurrent_0);
                GetMeasCurrent_VREF.Add(measCurrent_0);
                GetDpsCurrent("K19", "VREF2", out PinsData measCurrent_1);
                GetMeasCurrent_VREF.Add(measCurrent_1);
                GetDpsCurrent("K20", "VREF3", out PinsData measCurrent_2);
                GetMeasCurrent_VREF.Add(measCurrent_2);
                GetDpsCurrent("K21", "VREF4", out PinsData measCurrent_3);
                GetMeasCurrent_VREF.Add(measCurrent_3);
                Site.Hardware.Hardware.Wait(2);

                MergePinsData_AllPins(GetMeasCurrent_VREF, out PinsData ivrefValue1);
                Site.Result.TestLimit(ivrefValue1, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                GetDpsCurrent("K22", "VREF5", out PinsData measCurrent_4);
                GetMeasCurrent_VREF_1.Add(measCurrent_4);
                GetDpsCurrent("K23", "VREF6", out PinsData measCurrent_5);
                GetMeasCurrent_VREF_1.Add(measCurrent_5);
                Site.Hardware.Hardware.Wait(2);

                MergePinsData_AllPins(GetMeasCurrent_VREF_1, out PinsData ivrefValue2);
                Site.Result.TestLimit(ivrefValue2, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                GetDpsCurrent("K24", "VREFS", out PinsData ivrefValue3);
                Site.Result.TestLimit(ivrefValue3, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);
                Ins.UDB.UDB.Pins("K_REF").Off();
                Site.Hardware.Hardware.Wait(2);

                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Quiescent supply current with no pattern. The digital IO group is disconnected, VCC is
        /// applied at 5 V with a wait of 5, VREF is applied, K_REF is closed and the VCC reading is
        /// limited. Both supplies are then set to 0 V, disconnected and gated off together.
        /// </summary>
        public TEST FLOW_IST_CC()
        {
            try
            {
                #region 供电电流测试
                Ins.IO.Digital.Pins(IO).Disconnect();
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(5);
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.0025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").On();
                Site.Hardware.Hardware.Wait(2);
                PinsData __IccValue = new PinsData();
                Ins.Dps.Dps.Pins(VCC).GetResult(ref __IccValue);
                Site.Result.TestLimit(__IccValue, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                // "VCC," + VREF builds the list VCC,VREF, so each of these calls acts on both
                // supplies at once.
                Ins.Dps.Dps.Pins("VCC," + VREF).SetVoltage(0);
                Ins.Dps.Dps.Pins("VCC," + VREF).Disconnect();
                Ins.Dps.Dps.Pins("VCC," + VREF).Gate.Off();
                Site.Hardware.Hardware.Wait(2);

                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// VREF pin currents at 5 V with no pattern. VOUT_DPS is configured in the 2500 µA range
        /// with a ±2.5 mA clamp but left disconnected. VREF1 to VREF4, VREF5 and VREF6, and VREFS
        /// are then read and limited as in FLOW_IN_VREF1, followed by a supply reset and K_REF
        /// opened.
        /// </summary>
        public TEST FLOW_IST_VREF()
        {
            try
            {
                #region VREF
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.0025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.0025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").Off();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.FVMI();
                Ins.Dps.Dps.Pins("VOUT_DPS").CurrentRange._2500uA();
                Ins.Dps.Dps.Pins("VOUT_DPS").CurrentClamp(2.5e-3, -2.5e-3);
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Site.Hardware.Hardware.Wait(5);

                List<PinsData> GetMeasCurrent_VREF = new List<PinsData>();
                List<PinsData> GetMeasCurrent_VREF_1 = new List<PinsData>();

                GetDpsCurrent("K18", "VREF1", out PinsData measCurrent_0);
                GetMeasCurrent_VREF.Add(measCurrent_0);
                GetDpsCurrent("K19", "VREF2", out PinsData measCurrent_1);
                GetMeasCurrent_VREF.Add(measCurrent_1);
                GetDpsCurrent("K20", "VREF3", out PinsData measCurrent_2);
                GetMeasCurrent_VREF.Add(measCurrent_2);
                GetDpsCurrent("K21", "VREF4", out PinsData measCurrent_3);
                GetMeasCurrent_VREF.Add(measCurrent_3);
                Site.Hardware.Hardware.Wait(2);

                MergePinsData_AllPins(GetMeasCurrent_VREF, out PinsData ivrefValue1);
                Site.Result.TestLimit(ivrefValue1, 0, 0, 0, "");

                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                GetDpsCurrent("K22", "VREF5", out PinsData measCurrent_4);
                GetMeasCurrent_VREF_1.Add(measCurrent_4);
                GetDpsCurrent("K23", "VREF6", out PinsData measCurrent_5);
                GetMeasCurrent_VREF_1.Add(measCurrent_5);
                Site.Hardware.Hardware.Wait(2);

                MergePinsData_AllPins(GetMeasCurrent_VREF_1, out PinsData ivrefValue2);
                Site.Result.TestLimit(ivrefValue2, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                GetDpsCurrent("K24", "VREFS", out PinsData ivrefValue3);
                Site.Result.TestLimit(ivrefValue3, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);
                Ins.UDB.UDB.Pins("K_REF").Off();

                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }
        #endregion

        /// <summary>
        /// Reads the VOUT channels after the first-argument pattern with VREF at 1 V, then at 2.7
        /// V, then at 4 V. At each level the three group relays step through four states, and each
        /// state takes one sample on the matching channel set. The four readings are merged and
        /// limited, with an early return if no site remains. VCC and VREF are reset at the end,
        /// while K_REF is left closed.
        /// </summary>
        public TEST FLOW_VREF()
        {
            try
            {
                #region 基准电压测试
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.5, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                // VREF starts at 1 V; the same source is later stepped with SetVoltage while it
                // stays connected.
                App.Template.TemplateDps.ApplyVoltage(VREF, 1, 0.025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").On();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.Pins(IO).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                string patVrefTest = Customerdata.Arg[0].ParamValue;
                RunPattern(patVrefTest, out SiteDouble patVrefResult, true, 10);
                Site.Hardware.Hardware.Wait(2);

                List<PinsData> GetMeasVoltage_VREF1 = new List<PinsData>();
                List<PinsData> GetMeasVoltage_VREF2 = new List<PinsData>();
                List<PinsData> GetMeasVoltage_VREF3 = new List<PinsData>();
                // With all group relays open, VOUT_DPS_1ST is selected. The first read after each
                // VREF change waits 10; the later relay states in each set wait 2.
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(10);

                PinsData _1stFsv = new PinsData();
                // The second argument of Result is the sample count, here 1, as the
                // capturedSampleSize call in FLOW_FUNC shows.
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref _1stFsv, 1, 0, 10);
                GetMeasVoltage_VREF1.Add(_1stFsv);

                // Off/on/on selects VOUT_DPS_2ND.
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData _2ndFsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref _2ndFsv, 1, 0, 10);
                GetMeasVoltage_VREF1.Add(_2ndFsv);

                // On/off/off reads the third channel set together with VOUTS_DPS.
                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(2);
                PinsData _3rdFsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD,VOUTS_DPS").Result(ref _3rdFsv, 1, 0, 10);
                GetMeasVoltage_VREF1.Add(_3rdFsv);

                // All on selects VOUT_DPS_4TH.
                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData _4thFsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref _4thFsv, 1, 0, 10);
                GetMeasVoltage_VREF1.Add(_4thFsv);

                // Items keep read order, so limits line up with 1ST, 2ND, 3RD plus VOUTS, then
                // 4TH.
                MergePinsData_AllPins(GetMeasVoltage_VREF1, out PinsData _4SpltFSVs);
                Site.Result.TestLimit(_4SpltFSVs, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                #region BVR
                // The source is changed in place to 2.7 V. The wait of 2 settles it before the
                // relays go back to all open and the four reads repeat.
                Ins.Dps.Dps.Pins(VREF).SetVoltage(2.7);
                Site.Hardware.Hardware.Wait(2);
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(10);

                PinsData _1stLsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref _1stLsv, 1, 0, 10);
                GetMeasVoltage_VREF2.Add(_1stLsv);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData _2ndLsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref _2ndLsv, 1, 0, 10);
                GetMeasVoltage_VREF2.Add(_2ndLsv);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(2);
                PinsData _3rdLsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD,VOUTS_DPS").Result(ref _3rdLsv, 1, 0, 10);
                GetMeasVoltage_VREF2.Add(_3rdLsv);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData _4thLsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref _4thLsv, 1, 0, 10);
                GetMeasVoltage_VREF2.Add(_4thLsv);

                MergePinsData_AllPins(GetMeasVoltage_VREF2, out PinsData _4SpltLSVs);
                Site.Result.TestLimit(_4SpltLSVs, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                // Third pass at 4 V, with the same relay order and one-sample reads.
                Ins.Dps.Dps.Pins(VREF).SetVoltage(4);
                Site.Hardware.Hardware.Wait(2);
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(10);

                PinsData _1stHsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref _1stHsv, 1, 0, 10);
                GetMeasVoltage_VREF3.Add(_1stHsv);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData _2ndHsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref _2ndHsv, 1, 0, 10);
                GetMeasVoltage_VREF3.Add(_2ndHsv);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(2);
                PinsData _3rdHsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD,VOUTS_DPS").Result(ref _3rdHsv, 1, 0, 10);
                GetMeasVoltage_VREF3.Add(_3rdHsv);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData _4thHsv = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref _4thHsv, 1, 0, 10);
                GetMeasVoltage_VREF3.Add(_4thHsv);

                MergePinsData_AllPins(GetMeasVoltage_VREF3, out PinsData _4SpltHSVs);
                Site.Result.TestLimit(_4SpltHSVs, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                //开关阵列复位
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);
                return TEST.PASS;

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        #region FLOW_VOUT, new voltage array measument covered 2022086
        /// <summary>
        /// The relay state picks which channel set the VOUT DPS reads. All four variants switch
        /// K1/K2/K3 off again afterwards; note the relays switched off are the literal
        /// "K1,K2,K3", not the parameters passed in.
        /// </summary>
        private void GetDPSVoltage_VOUT_Group1(string K1, string K2, string K3, string VoutPins, out PinsData measVoltage)
        {
            measVoltage = new PinsData();
            try
            {
                // All three passed relays are opened, and the longest settle of the four variants,
                // 10, follows before the read.
                Ins.UDB.UDB.Pins(K1).Off(); Ins.UDB.UDB.Pins(K2).Off(); Ins.UDB.UDB.Pins(K3).Off();
                Site.Hardware.Hardware.Wait(10);
                Ins.Dps.Dps.Pins(VoutPins).GetResult(ref measVoltage);
                Ins.UDB.UDB.Pins("K1,K2,K3").Off();
                // In this variant only, a further wait of 2 follows the release.
                Site.Hardware.Hardware.Wait(2);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in GetDPSVoltage_ParallelTest function:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Same read as Group1, but with the passed relays set off/on/on and a settle of 2.
        /// </summary>
        private void GetDPSVoltage_VOUT_Group2(string K1, string K2, string K3, string VoutPins, out PinsData measVoltage)
        {
            measVoltage = new PinsData();
            try
            {
                Ins.UDB.UDB.Pins(K1).Off(); Ins.UDB.UDB.Pins(K2).On(); Ins.UDB.UDB.Pins(K3).On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(VoutPins).GetResult(ref measVoltage);
                Ins.UDB.UDB.Pins("K1,K2,K3").Off();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in GetDPSVoltage_ParallelTest function:\r\n" + ex.Message);
            }
        }
        /// <summary>
        /// Variant with the passed relays set on/off/off.
        /// </summary>
        private void GetDPSVoltage_VOUT_Group3(string K1, string K2, string K3, string VoutPins, out PinsData measVoltage)
        {
            measVoltage = new PinsData();
            try
            {
                Ins.UDB.UDB.Pins(K1).On(); Ins.UDB.UDB.Pins(K2).Off(); Ins.UDB.UDB.Pins(K3).Off();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(VoutPins).GetResult(ref measVoltage);
                Ins.UDB.UDB.Pins("K1,K2,K3").Off();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in GetDPSVoltage_ParallelTest function:\r\n" + ex.Message);
            }
        }
        /// <summary>
        /// Variant with all three passed relays on.
        /// </summary>
        private void GetDPSVoltage_VOUT_Group4(string K1, string K2, string K3, string VoutPins, out PinsData measVoltage)
        {
            measVoltage = new PinsData();
            try
            {
                Ins.UDB.UDB.Pins(K1).On(); Ins.UDB.UDB.Pins(K2).On(); Ins.UDB.UDB.Pins(K3).On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(VoutPins).GetResult(ref measVoltage);
                Ins.UDB.UDB.Pins("K1,K2,K3").Off();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in GetDPSVoltage_ParallelTest function:\r\n" + ex.Message);
            }
        }
        #endregion FLOW_VOUT

        #region  2022-08-6 TNC ADC FSE, ZE, ZCO and Full scale.
        /// <summary>
        /// Two passes with VREF at the ideal 4 V. First, the second-argument pattern runs and five
        /// relay states are read with 32 samples each into FSE_EV. Then the first-argument pattern
        /// runs, K_REF is opened, and K18 to K24 are closed in turn while VREFSERON reads single
        /// VOUT channels, giving 23 readings merged into VOUT_FS. After VOUT_FS is limited, a
        /// percentage error built from both sets is limited as well.
        /// </summary>
        public TEST FLOW_FSE_ZE()
        {
            try
            {
                #region FSE_ZCE
                // Ideal is both the VREF level applied below and the reference for the percentage
                // error, so changing it changes both.
                double Ideal = 4;

                App.Template.TemplateDps.ApplyVoltage(VCC, 5.0, 0.5, 2, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                Ins.UDB.UDB.Pins("K_REF").On();
                App.Template.TemplateDps.ApplyVoltage(VREF, Ideal, 0.025, 2, RelayMode.FVMIClamp);

                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                string patFse_Ze = Customerdata.Arg[1].ParamValue;
                RunPattern(patFse_Ze, out SiteDouble patFse_Ze_Result, true, 10);
                // Waits 20 after the pattern, longer than the wait of 2 that most other flows use.
                Site.Hardware.Hardware.Wait(20);

                List<PinsData> GetMeasVoltage_FSE_ZE = new List<PinsData>();

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData FSE_EVStage1 = new PinsData();
                // Every read in this flow takes 32 samples.
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref FSE_EVStage1, 32, 0, 10);
                GetMeasVoltage_FSE_ZE.Add(FSE_EVStage1);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData FSE_EVStage2 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref FSE_EVStage2, 32, 0, 10);
                GetMeasVoltage_FSE_ZE.Add(FSE_EVStage2);

                // Stage 3 opens the group relays and closes K15 to read VOUTS_DPS. Nothing in this
                // flow opens K15 again, so it stays closed through stages 4 and 5 and the second
                // pass.
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Ins.UDB.UDB.Pins(K15).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData FSE_EVStage3 = new PinsData();
                Ins.Dps.Dps.Pins("VOUTS_DPS").Result(ref FSE_EVStage3, 32, 0, 10);
                GetMeasVoltage_FSE_ZE.Add(FSE_EVStage3);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData FSE_EVStage4 = new PinsData();
                // Stage 4 names its five channels directly instead of using a channel-set name.
                Ins.Dps.Dps.Pins("VOUT3_DPS,VOUT7_DPS,VOUT11_DPS,VOUT15_DPS,VOUT19_DPS").Result(ref FSE_EVStage4, 32, 0, 10);
                GetMeasVoltage_FSE_ZE.Add(FSE_EVStage4);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData FSE_EVStage5 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref FSE_EVStage5, 32, 0, 10);
                GetMeasVoltage_FSE_ZE.Add(FSE_EVStage5);

                // FSE_EV holds the stages in read order: 1ST, 2ND, VOUTS, the five named channels,
                // then 4TH.
                MergePinsData_AllPins(GetMeasVoltage_FSE_ZE, out PinsData FSE_EV);
                Site.Hardware.Hardware.Wait(2);
                Site.Result.TestLimit(FSE_EV, 0, 0, 0, "");

                #endregion FSE_ZCE
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                #region FSE_DNL_INL
                Site.Hardware.Hardware.Wait(2);
                string patFse_Ze_FSE_DNL_INL = Customerdata.Arg[0].ParamValue;
                // This pass takes its pattern from the first argument, while the first pass used
                // the second, so this flow needs two arguments.
                RunPattern(patFse_Ze_FSE_DNL_INL, out SiteDouble patFse_Ze_FSE_DNL_INL_Result, true, 10);
                Site.Hardware.Hardware.Wait(20);
                // K_REF is opened after the second pattern has run and before the per-channel
                // reads.
                Ins.UDB.UDB.Pins("K_REF").Off();

                List<PinsData> GetMeasVoltage_VOUT_FSE = new List<PinsData>();

                // Each of K18 to K23 is closed alone while VREFSERON steps the group relays; with
                // K18, the four group patterns give VOUT1 to VOUT4. K22 covers three channels, and
                // K23 covers three with the patterns starting at on/on/on, so VOUT1 to VOUT22 are
                // each read once.
                Ins.UDB.UDB.Pins("K18").On();
                PinsData VOUT_FSE_1 = new PinsData();
                VREFSERON(false, false, false, "VOUT1_DPS", ref VOUT_FSE_1);
                PinsData VOUT_FSE_2 = new PinsData();
                VREFSERON(false, true, true, "VOUT2_DPS", ref VOUT_FSE_2);
                PinsData VOUT_FSE_3 = new PinsData();
                VREFSERON(true, false, false, "VOUT3_DPS", ref VOUT_FSE_3);
                PinsData VOUT_FSE_4 = new PinsData();
                VREFSERON(true, true, true, "VOUT4_DPS", ref VOUT_FSE_4);

                Ins.UDB.UDB.Pins("K18").Off(); Ins.UDB.UDB.Pins("K19").On();
                PinsData VOUT_FSE_5 = new PinsData();
                VREFSERON(false, false, false, "VOUT5_DPS", ref VOUT_FSE_5);
                PinsData VOUT_FSE_6 = new PinsData();
                VREFSERON(false, true, true, "VOUT6_DPS", ref VOUT_FSE_6);
                PinsData VOUT_FSE_7 = new PinsData();
                VREFSERON(true, false, false, "VOUT7_DPS", ref VOUT_FSE_7);
                PinsData VOUT_FSE_8 = new PinsData();
                VREFSERON(true, true, true, "VOUT8_DPS", ref VOUT_FSE_8);

                Ins.UDB.UDB.Pins("K19").Off(); Ins.UDB.UDB.Pins("K20").On();
                PinsData VOUT_FSE_9 = new PinsData();
                VREFSERON(false, false, false, "VOUT9_DPS", ref VOUT_FSE_9);
                PinsData VOUT_FSE_10 = new PinsData();
                VREFSERON(false, true, true, "VOUT10_DPS", ref VOUT_FSE_10);
                PinsData VOUT_FSE_11 = new PinsData();
                VREFSERON(true, false, false, "VOUT11_DPS", ref VOUT_FSE_11);
                PinsData VOUT_FSE_12 = new PinsData();
                VREFSERON(true, true, true, "VOUT12_DPS", ref VOUT_FSE_12);

                Ins.UDB.UDB.Pins("K20").Off(); Ins.UDB.UDB.Pins("K21").On();
                PinsData VOUT_FSE_13 = new PinsData();
                VREFSERON(false, false, false, "VOUT13_DPS", ref VOUT_FSE_13);
                PinsData VOUT_FSE_14 = new PinsData();
                VREFSERON(false, true, true, "VOUT14_DPS", ref VOUT_FSE_14);
                PinsData VOUT_FSE_15 = new PinsData();
                VREFSERON(true, false, false, "VOUT15_DPS", ref VOUT_FSE_15);
                PinsData VOUT_FSE_16 = new PinsData();
                VREFSERON(true, true, true, "VOUT16_DPS", ref VOUT_FSE_16);

                Ins.UDB.UDB.Pins("K21").Off(); Ins.UDB.UDB.Pins("K22").On();
                PinsData VOUT_FSE_17 = new PinsData();
                VREFSERON(false, false, false, "VOUT17_DPS", ref VOUT_FSE_17);
                PinsData VOUT_FSE_18 = new PinsData();
                VREFSERON(false, true, true, "VOUT18_DPS", ref VOUT_FSE_18);
                PinsData VOUT_FSE_19 = new PinsData();
                VREFSERON(true, false, false, "VOUT19_DPS", ref VOUT_FSE_19);

                Ins.UDB.UDB.Pins("K22").Off(); Ins.UDB.UDB.Pins("K23").On();
                PinsData VOUT_FSE_20 = new PinsData();
                VREFSERON(true, true, true, "VOUT20_DPS", ref VOUT_FSE_20);
                PinsData VOUT_FSE_21 = new PinsData();
                VREFSERON(false, false, false, "VOUT21_DPS", ref VOUT_FSE_21);
                PinsData VOUT_FSE_22 = new PinsData();
                VREFSERON(false, true, true, "VOUT22_DPS", ref VOUT_FSE_22);

                Ins.UDB.UDB.Pins("K23").Off(); Ins.UDB.UDB.Pins("K24").On();
                // K24, with the group relays open and K15 closed, reads VOUTS_DPS as the 23rd
                // value, again with 32 samples.
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Ins.UDB.UDB.Pins(K15).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VOUT_FSE_23 = new PinsData();
                Ins.Dps.Dps.Pins("VOUTS_DPS").Result(ref VOUT_FSE_23, 32, 0, 10);

                // The list is ordered by group-relay pattern, not by channel number: off/off/off
                // channels 1, 5, 9, 13, 17, 21; then off/on/on 2, 6, 10, 14, 18, 22; then VOUTS;
                // then on/off/off 3, 7, 11, 15, 19; then on/on/on 4, 8, 12, 16, 20. That matches
                // the stage order of FSE_EV, which the error formula below pairs with VOUT_FS.
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_1);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_5);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_9);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_13);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_17);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_21);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_2);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_6);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_10);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_14);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_18);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_22);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_23);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_3);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_7);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_11);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_15);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_19);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_4);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_8);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_12);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_16);
                GetMeasVoltage_VOUT_FSE.Add(VOUT_FSE_20);

                MergePinsData_AllPins(GetMeasVoltage_VOUT_FSE, out PinsData VOUT_FS);
                Site.Result.TestLimit(VOUT_FS, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                // Read from the inside out, the nested calls compute ((VOUT_FS − Ideal) − FSE_EV)
                // / Ideal × 100. Example: readings of 4.010 and 0.002 give (4.010 − 4 − 0.002) / 4
                // × 100 = 0.2.
                PinsData DNL_INL = PinsDataExtensionMode.Mul(PinsDataExtensionMode.Div(PinsDataExtensionMode.Sub(PinsDataExtensionMode.Sub(VOUT_FS, Ideal), FSE_EV), Ideal), 100);
                Site.Result.TestLimit(DNL_INL, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }
                #endregion FSE_DNL_INL

                return TEST.PASS;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Loaded output check. After the first-argument pattern runs, VOUT_IO is switched to PPMU
        /// force-current at 1 mA with a 5 V / -2 V voltage clamp. Five relay states are then read
        /// with Result(…, 32, 32, 10). The merged readings are limited, and VCC, VREF and the
        /// VOUT_IO PPMU are reset.
        /// </summary>
        public TEST FLOW_ZCO()
        {
            try
            {
                #region ZCO
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                Ins.UDB.UDB.Pins("K_REF").On();
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                // VOUT_IO is disconnected on the digital side before the pattern and again before
                // the PPMU takes it over.
                Ins.IO.Digital.Pins("VOUT_IO").Disconnect();
                Site.Hardware.Hardware.Wait(2);
                string patZCE = Customerdata.Arg[0].ParamValue;
                RunPattern(patZCE, out SiteDouble patZCE_Result, true, 10);
                Site.Hardware.Hardware.Wait(2);
                #endregion

                #region VOUT_ZCO
                Ins.IO.Digital.Pins("VOUT_IO").Disconnect();
                // The PPMU is configured while still disconnected (mode, 5 mA range, ±2 mA clamp,
                // current and voltage clamp) and is only then connected and gated.
                Ins.IO.Ppmu.Pins("VOUT_IO").Mode.FIMV();
                Ins.IO.Ppmu.Pins("VOUT_IO").CurrentRange._5mA();
                Ins.IO.Ppmu.Pins("VOUT_IO").CurrentClamp(2e-3, -2e-3);
                Ins.IO.Ppmu.Pins("VOUT_IO").SetCurrent(1e-3); // first current level
                Ins.IO.Ppmu.Pins("VOUT_IO").VoltageClamp(5, -2);
                Ins.IO.Ppmu.Pins("VOUT_IO").Connect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.On();

                List<PinsData> GetMeasVoltage_VOUT_ZCO = new List<PinsData>();
                Ins.IO.Ppmu.Pins("VOUT_IO").SetCurrent(1e-3); // Forcing current load
                Site.Hardware.Hardware.Wait(5);
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(10);
                PinsData ZCO_EVStage1 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref ZCO_EVStage1, 32, 32, 10);
                GetMeasVoltage_VOUT_ZCO.Add(ZCO_EVStage1);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(10);
                PinsData ZCO_EVStage2 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref ZCO_EVStage2, 32, 32, 10);
                GetMeasVoltage_VOUT_ZCO.Add(ZCO_EVStage2);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Ins.UDB.UDB.Pins(K15).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData ZCO_EVStage3 = new PinsData();
                Ins.Dps.Dps.Pins("VOUTS_DPS").Result(ref ZCO_EVStage3, 32, 32, 10);
                GetMeasVoltage_VOUT_ZCO.Add(ZCO_EVStage3);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(10);
                PinsData ZCO_EVStage4 = new PinsData();
                // Stage 4 reads VOUT_DPS_3RD alone because VOUTS_DPS was already read in stage 3;
                // K15 stays closed from that stage on.
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD").Result(ref ZCO_EVStage4, 32, 32, 10);
                GetMeasVoltage_VOUT_ZCO.Add(ZCO_EVStage4);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(10);
                PinsData ZCO_EVStage5 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref ZCO_EVStage5, 32, 32, 10);
                GetMeasVoltage_VOUT_ZCO.Add(ZCO_EVStage5);

                MergePinsData_AllPins(GetMeasVoltage_VOUT_ZCO, out PinsData ZCO_EV);
                Site.Result.TestLimit(ZCO_EV, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                //开关阵列复位
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);

                App.Template.TemplatePpmu.Reset("VOUT_IO", 3);
                #endregion VOUT_ZCO

                return TEST.PASS;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Same five-stage read as FLOW_ZCO, but with VREF at 4 V and 64 samples per read. The 1 mA
        /// VOUT_IO load uses a ±5 mA clamp and a 6 V / -1 V voltage clamp.
        /// </summary>
        public TEST FLOW_FULLSCALE_OUTPUT()
        {
            try
            {
                #region 供电VER=4V
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.5, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 4, 0.025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                string patFre = Customerdata.Arg[0].ParamValue;
                RunPattern(patFre, out SiteDouble freResult, true, 10);
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.Pins("VOUT_IO").Disconnect();

                List<PinsData> GetMeasVoltage_FSV = new List<PinsData>(); // full scale voltage
                Ins.IO.Digital.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Mode.FIMV();
                Ins.IO.Ppmu.Pins("VOUT_IO").CurrentRange._5mA();
                Ins.IO.Ppmu.Pins("VOUT_IO").CurrentClamp(5e-3, -5e-3);
                Ins.IO.Ppmu.Pins("VOUT_IO").VoltageClamp(6, -1);
                // The 1 mA load is set before Connect, whereas FLOW_ZCO sets it again after
                // gating.
                Ins.IO.Ppmu.Pins("VOUT_IO").SetCurrent(1e-3);//Force current load
                Ins.IO.Ppmu.Pins("VOUT_IO").Connect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.On();
                Site.Hardware.Hardware.Wait(5);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData VOUT_FS_1 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref VOUT_FS_1, 64, 0, 10);
                GetMeasVoltage_FSV.Add(VOUT_FS_1);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VOUT_FS_2 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref VOUT_FS_2, 64, 0, 10);
                GetMeasVoltage_FSV.Add(VOUT_FS_2);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Ins.UDB.UDB.Pins(K15).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VOUT_FS_3 = new PinsData();
                Ins.Dps.Dps.Pins("VOUTS_DPS").Result(ref VOUT_FS_3, 64, 0, 10);
                GetMeasVoltage_FSV.Add(VOUT_FS_3);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData VOUT_FS_4 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD").Result(ref VOUT_FS_4, 64, 0, 10);
                GetMeasVoltage_FSV.Add(VOUT_FS_4);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VOUT_FS_5 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref VOUT_FS_5, 64, 0, 10);
                GetMeasVoltage_FSV.Add(VOUT_FS_5);
                MergePinsData_AllPins(GetMeasVoltage_FSV, out PinsData VOUT_FS);

                Site.Result.TestLimit(VOUT_FS, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                { return TEST.PASS; }

                //开关阵列
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);
                App.Template.TemplatePpmu.Reset("VOUT_IO", 3);
                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Two passes with VOUT_DPS as a forced source. At 0 V, the first-argument pattern runs and
        /// the five relay states are read with one sample each. VOUT_DPS is then moved to 5 V, the
        /// second-argument pattern runs, and the same five states are read again. Each pass is
        /// merged and limited, and VCC, VOUT_DPS and VREF are reset at the end.
        /// </summary>
        public TEST FLOW_OUTPUT_SHORT()
        {
            try
            {
                //测试condition
                #region  VOUT对VCC/VREF短路模式设置
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.5, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.0025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").On();
                Site.Hardware.Hardware.Wait(2);
                // VOUT_DPS goes through the same ApplyVoltage template as the supplies, at 0 here.
                App.Template.TemplateDps.ApplyVoltage("VOUT_DPS", 0, 0.5, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);

                //短路电流测试，VOUT对VCC/VREF短路
                string patShortToVrefv = Customerdata.Arg[0].ParamValue;
                RunPattern(patShortToVrefv, out SiteDouble patShortToVrefvResult, true, 10);
                Site.Hardware.Hardware.Wait(2);
                // One list per pass; each pass gets its own merge and limit.
                List<PinsData> GetMeasVoltage_Short1 = new List<PinsData>();
                List<PinsData> GetMeasVoltage_Short3 = new List<PinsData>();
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData tOpenShortVout1 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref tOpenShortVout1, 1, 0, 10);
                GetMeasVoltage_Short1.Add(tOpenShortVout1);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData tOpenShortVout2 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref tOpenShortVout2, 1, 0, 10);
                GetMeasVoltage_Short1.Add(tOpenShortVout2);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Ins.UDB.UDB.Pins(K15).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData tOpenShortVout3 = new PinsData();
                Ins.Dps.Dps.Pins("VOUTS_DPS").Result(ref tOpenShortVout3, 1, 0, 10);
                GetMeasVoltage_Short1.Add(tOpenShortVout3);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData tOpenShortVout4 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD").Result(ref tOpenShortVout4, 1, 0, 10);
                GetMeasVoltage_Short1.Add(tOpenShortVout4);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData tOpenShortVout5 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref tOpenShortVout5, 1, 0, 10);
                GetMeasVoltage_Short1.Add(tOpenShortVout5);

                MergePinsData_AllPins(GetMeasVoltage_Short1, out PinsData _4SpltSV);
                Site.Result.TestLimit(_4SpltSV, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                //恢复系统工作模式
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                // The level change to 5 V happens between Disconnect and Connect.
                Ins.Dps.Dps.Pins("VOUT_DPS").SetVoltage(5);
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                // The second pattern comes from the second flow argument, so this flow needs two.
                string patShortToVrefv1 = Customerdata.Arg[1].ParamValue;
                RunPattern(patShortToVrefv1, out SiteDouble patShortToVrefvResult1, true, 10);
                Site.Hardware.Hardware.Wait(2);
                //VOUT对VREF_H短路测试
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData VrefhVout1 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref VrefhVout1, 1, 0, 10);
                GetMeasVoltage_Short3.Add(VrefhVout1);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VrefhVout2 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref VrefhVout2, 1, 0, 10);
                GetMeasVoltage_Short3.Add(VrefhVout2);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Ins.UDB.UDB.Pins(K15).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VrefhVout3 = new PinsData();
                Ins.Dps.Dps.Pins("VOUTS_DPS").Result(ref VrefhVout3, 1, 0, 10);
                GetMeasVoltage_Short3.Add(VrefhVout3);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(5);
                PinsData VrefhVout4 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_3RD").Result(ref VrefhVout4, 1, 0, 10);
                GetMeasVoltage_Short3.Add(VrefhVout4);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(5);
                PinsData VrefhVout5 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref VrefhVout5, 1, 0, 10);
                GetMeasVoltage_Short3.Add(VrefhVout5);

                MergePinsData_AllPins(GetMeasVoltage_Short3, out PinsData _4SpltSV1);
                Site.Result.TestLimit(_4SpltSV1, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                //开关阵列复位
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset("VOUT_DPS", 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);

                return TEST.PASS;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// After the first-argument pattern, reads four relay states: 1ST and 2ND with one sample
        /// each, then the five named channels and 4TH with 10 samples each. There is no K15 stage,
        /// so VOUTS_DPS is not read. The four readings are merged and limited, and then VCC,
        /// VOUT_DPS and VREF are reset.
        /// </summary>
        public TEST FLOW_SCK_FREQ()
        {
            try
            {
                #region VCC供电
                App.Template.TemplateDps.ApplyVoltage(VCC, 5, 0.025, 3, RelayMode.FVMIClamp);
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.ApplyVoltage(VREF, 5, 0.0025, 3, RelayMode.FVMIClamp);
                Ins.UDB.UDB.Pins("K_REF").On();
                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);
                string patSckFre = Customerdata.Arg[0].ParamValue;
                RunPattern(patSckFre, out SiteDouble patSckFreResult, true, 10);

                List<PinsData> GetMeasVoltage_SckFre = new List<PinsData>();
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(2);
                PinsData voutS1 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_1ST").Result(ref voutS1, 1, 0, 10);
                GetMeasVoltage_SckFre.Add(voutS1);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData voutS2 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_2ND").Result(ref voutS2, 1, 0, 10);
                GetMeasVoltage_SckFre.Add(voutS2);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(2);
                PinsData _3rdFSV = new PinsData();
                // From this stage on, reads take 10 samples instead of 1.
                Ins.Dps.Dps.Pins("VOUT3_DPS,VOUT7_DPS,VOUT11_DPS,VOUT15_DPS,VOUT19_DPS").Result(ref _3rdFSV, 10, 0, 10);
                GetMeasVoltage_SckFre.Add(_3rdFSV);

                Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); Ins.UDB.UDB.Pins(K_VOUT_Group3).On();
                Site.Hardware.Hardware.Wait(2);
                PinsData voutS5 = new PinsData();
                Ins.Dps.Dps.Pins("VOUT_DPS_4TH").Result(ref voutS5, 10, 0, 10);
                GetMeasVoltage_SckFre.Add(voutS5);

                MergePinsData_AllPins(GetMeasVoltage_SckFre, out PinsData _4SPLT);
                Site.Result.TestLimit(_4SPLT, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                {
                    return TEST.PASS;
                }

                //开关阵列
                Site.Hardware.Hardware.Wait(2);
                App.Template.TemplateDps.Reset(VCC, 0.025, 3);
                App.Template.TemplateDps.Reset("VOUT_DPS", 0.025, 3);
                App.Template.TemplateDps.Reset(VREF, 0.025, 3);
                #endregion
                return TEST.PASS;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception occurred in RunPattern function:\r\n" + ex.Message);
                return TEST.FAIL;
            }
        }
        #endregion

        #region Time 21-01-28 inherited device
        /// <summary>
        /// Captures one long waveform on VOUT_DPS_1ST while the second-argument pattern runs. It
        /// dumps the first six channels of site entry 0 to a CSV file and passes the first channel
        /// to DAC_Static_DSP for per-site INL and DNL, both of which are limited. Any exception
        /// returns FAIL with no message box.
        /// </summary>
        public TEST FLOW_FUNC()
        {
            try
            {
                #region VCC供电

                // VCC is set up step by step (FVMI, 500 mA range, ±80 mA clamp, 5 V) instead of
                // through ApplyVoltage; VREF follows with the 2500 µA range and a ±2.5 mA clamp.
                Ins.Dps.Dps.Pins(VCC).Mode.FVMI();
                Ins.Dps.Dps.Pins(VCC).CurrentRange._500mA();
                Ins.Dps.Dps.Pins(VCC).CurrentClamp(80e-3, -80e-3);
                Ins.Dps.Dps.Pins(VCC).SetVoltage(5);
                Ins.Dps.Dps.Pins(VCC).Connect();
                Ins.Dps.Dps.Pins(VCC).Gate.On();
                Site.Hardware.Hardware.Wait(2);

                Ins.Dps.Dps.Pins(VREF).Mode.FVMI();
                Ins.Dps.Dps.Pins(VREF).CurrentRange._2500uA();
                Ins.Dps.Dps.Pins(VREF).CurrentClamp(2.5e-3, -2.5e-3);
                Ins.Dps.Dps.Pins(VREF).SetVoltage(5);
                Ins.Dps.Dps.Pins(VREF).Connect();
                Ins.Dps.Dps.Pins(VREF).Gate.On();
                Ins.UDB.UDB.Pins("K_REF").On(); // interface Vref

                Site.Hardware.Hardware.Wait(2);

                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Mode.HighImpedance();
                Ins.Dps.Dps.Pins("VOUT_DPS").Connect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.On();
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(2);

                // Both the acquisition size and the Result read use this value, so the two always
                // match.
                int capturedSampleSize = 208800;
                string onChannel = "VOUT_DPS_1ST";
                Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); Ins.UDB.UDB.Pins(K_VOUT_Group3).Off();
                Site.Hardware.Hardware.Wait(2);
                PinsData fullPinsData = new PinsData();
                string patFunction_1 = Customerdata.Arg[1].ParamValue;

                // The acquisition is armed before the pattern with an average of 1, the sample
                // size and Trigger.SW(false). WaitForCaptureDone runs after RunPattern returns and
                // before Result reads the samples, so reordering these calls changes what is
                // captured.
                Ins.Dps.Dps.Pins(onChannel).Acq.SetHardwareAverageCount(1);
                Ins.Dps.Dps.Pins(onChannel).Acq.SetSampleSize(capturedSampleSize);
                Ins.Dps.Dps.Pins(onChannel).Trigger.SW(false);
                RunPattern(patFunction_1, out SiteDouble freResult_1, true, 10);
                Ins.Dps.Dps.Pins(onChannel).Acq.WaitForCaptureDone(1, 10);
                Ins.Dps.Dps.Pins(onChannel).Result(ref fullPinsData, capturedSampleSize, 0, 10);

                // The dump indexes Item[0] to Item[5] and doubleListSiteValue[0], so it writes
                // only the first site entry and needs at least six items, each holding
                // capturedSampleSize samples.
                StreamWriter vout = new StreamWriter(@"C:\SITE\vout.csv");
                vout.WriteLine("Index,G1_1,G1_2,G1_3,G1_4,G1_5,G1_6");
                for (int i = 0; i < capturedSampleSize; i++)
                {
                    vout.WriteLine(i + "," +
                                    fullPinsData.Item[0].doubleListSiteValue[0][i] + "," +
                                    fullPinsData.Item[1].doubleListSiteValue[0][i] + "," +
                                    fullPinsData.Item[2].doubleListSiteValue[0][i] + "," +
                                    fullPinsData.Item[3].doubleListSiteValue[0][i] + "," +
                                    fullPinsData.Item[4].doubleListSiteValue[0][i] + "," +
                                    fullPinsData.Item[5].doubleListSiteValue[0][i] + ",");
                }
                vout.Close();

                // These values and skipLines must agree with the ramp the pattern produces and
                // with the captured length.
                int samplePerStep = 50;
                int dacBit = 12;
                double vrefVoltage = 5;
                int skipLines = 2364;

                // Only Item[0], the first channel of VOUT_DPS_1ST, is analysed; DAC_Static_DSP
                // fills one value per site entry.
                DAC_Static_DSP(fullPinsData.Item[0], dacBit, samplePerStep, vrefVoltage, out SiteDouble INLs, out SiteDouble DNLs, skipLines);

                Site.Result.TestLimit(DNLs, 0, 0, 0, "");
                Site.Result.TestLimit(INLs, 0, 0, 0, "");
                if (Current.SitesInfo.ActiveSites.Count == 0)
                { return TEST.PASS; }
                #endregion
                return TEST.PASS;
            }
            catch
            {
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Measures, per site, when each of 22 VOUT outputs first reads 1 in a 500-sample digital
        /// capture taken while the first-argument pattern runs on 3 V supplies. The earliest
        /// capture index for each pin, times 40e-9, becomes that pin's value, and the 22 values are
        /// limited. A pin never seen at 1 keeps 9.9E37.
        /// </summary>
        public TEST FLOW_TIME1()
        {
            try
            {
                #region VCC供电
                PinsData fullPinsData = new PinsData();
                Ins.Dps.Dps.Pins(VCC).Mode.FVMI();
                Ins.Dps.Dps.Pins(VCC).CurrentRange._500mA();
                Ins.Dps.Dps.Pins(VCC).CurrentClamp(80e-3, -80e-3);
                Ins.Dps.Dps.Pins(VCC).SetVoltage(3);
                Ins.Dps.Dps.Pins(VCC).Connect();
                Ins.Dps.Dps.Pins(VCC).Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(VREF).Mode.FVMI();
                Ins.Dps.Dps.Pins(VREF).CurrentRange._2500uA();
                Ins.Dps.Dps.Pins(VREF).CurrentClamp(2.5e-3, -2.5e-3);
                Ins.Dps.Dps.Pins(VREF).SetVoltage(3);
                Ins.Dps.Dps.Pins(VREF).Connect();
                Ins.Dps.Dps.Pins(VREF).Gate.On();
                Ins.UDB.UDB.Pins("K_REF").On(); // interface Vref

                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();

                // The PPMU reading of VOUT1_22 gives fullPinsData its pin items and per-site
                // slots; every value it returns is overwritten below before the limit.
                Ins.IO.Ppmu.Pins("VOUT1_22").Result(ref fullPinsData, 1, 0, 10);

                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();

                string capNames = "CaptureData";
                string patFunction_1 = Customerdata.Arg[0].ParamValue;
                // The capture is defined before the pattern runs, under the name in capNames with
                // 500 samples, and is read back by that same name afterwards.
                Ins.IO.Digital.Capture(patFunction_1, "VOUT1_IO,VOUT2_IO,VOUT3_IO,VOUT4_IO,VOUT5_IO,VOUT6_IO,VOUT7_IO,VOUT8_IO,VOUT9_IO,VOUT10_IO,VOUT11_IO,VOUT12_IO,VOUT13_IO,VOUT14_IO,VOUT15_IO,VOUT16_IO,VOUT17_IO,VOUT18_IO,VOUT19_IO,VOUT20_IO,VOUT21_IO,VOUT22_IO").SampleSize(capNames, 500);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(3);
                RunPattern(patFunction_1, out SiteDouble freResult_1, true, 10);

                //compare pins
                Ins.IO.Digital.Pins("VOUT1_22").Disconnect();

                // Filled from the capture named capNames, with one array of words per site.
                SiteDouble capturedData = new SiteDouble();
                Ins.IO.Digital.Capture(patFunction_1, "VOUT1_IO,VOUT2_IO,VOUT3_IO,VOUT4_IO,VOUT5_IO,VOUT6_IO,VOUT7_IO,VOUT8_IO,VOUT9_IO,VOUT10_IO,VOUT11_IO,VOUT12_IO,VOUT13_IO,VOUT14_IO,VOUT15_IO,VOUT16_IO,VOUT17_IO,VOUT18_IO,VOUT19_IO,VOUT20_IO,VOUT21_IO,VOUT22_IO").Result(capNames, ref capturedData);
                Site.Hardware.Hardware.Wait(2);
                #endregion

                #region time measurement
                // Every pin on every site starts at the 9.9E37 sentinel, so the minimum search
                // below can only lower it.
                foreach (var i in Current.SitesInfo.SitesLoop)
                {
                    for (int j = 0; j < 22; j++)
                    {
                        fullPinsData.Item[j].SiteValue[(int)i] = 9.9E37; // replace a default value
                    }
                }
                foreach (var i in Current.SitesInfo.SitesLoop)
                {
                    // Each captured word holds one bit per pin. Bit k maps to item 21 - k, so bit
                    // 0 updates the last item and bit 21 the first, and a set bit records the time
                    // j * 40e-9 if it is earlier than the pin's current value. Example: a word of
                    // 5 at j = 3 sets bits 0 and 2, giving items 21 and 19 a time of 1.2e-7.
                    for (int j = 0; j < capturedData.SiteArrayValue[(int)i].Length; j++)
                    {
                        if (capturedData.SiteArrayValue[(int)i][j] > 0)
                        {
                            for (int k = 0; k < 22; k++)
                            {
                                if (((int)capturedData.SiteArrayValue[(int)i][j] >> k & 0x1) == 1)
                                {
                                    if (j * 40e-9 < fullPinsData.Item[21 - k].SiteValue[(int)i])
                                    {
                                        fullPinsData.Item[21 - k].SiteValue[(int)i] = j * 40e-9;
                                    }
                                }
                            }
                            // 2^22 - 1 = 4194303 has all 22 bits set. Once a word shows every pin
                            // at 1, later indices could only give larger times, so the scan for
                            // that site stops.
                            if (capturedData.SiteArrayValue[(int)i][j] == Math.Pow(2, 22) - 1) { break; }
                        }

                        // Logs each scanned word, zeros included; the all-ones word that ends the
                        // scan is not logged because the break comes first.
                        Site.Result.Message("captured value:" + capturedData.SiteArrayValue[i.Index][j]);
                    }
                }
                Site.Result.TestLimit(fullPinsData, 0, 0, 0, "");
                #endregion

                return TEST.PASS;
            }
            catch
            {
                return TEST.FAIL;
            }
        }

        /// <summary>
        /// Same timing measurement as FLOW_TIME1 but on 5 V supplies. The capture is set up and the
        /// pattern run twice, and the result is read after the second run. Captured words are not
        /// logged, and the capture name differs in case.
        /// </summary>
        public TEST FLOW_TIME2()
        {
            try
            {
                #region VCC供电
                PinsData fullPinsData = new PinsData();
                Ins.Dps.Dps.Pins(VCC).Mode.FVMI();
                Ins.Dps.Dps.Pins(VCC).CurrentRange._500mA();
                Ins.Dps.Dps.Pins(VCC).CurrentClamp(80e-3, -80e-3);
                Ins.Dps.Dps.Pins(VCC).SetVoltage(5);
                Ins.Dps.Dps.Pins(VCC).Connect();
                Ins.Dps.Dps.Pins(VCC).Gate.On();
                Site.Hardware.Hardware.Wait(2);
                Ins.Dps.Dps.Pins(VREF).Mode.FVMI();
                Ins.Dps.Dps.Pins(VREF).CurrentRange._2500uA();
                Ins.Dps.Dps.Pins(VREF).CurrentClamp(2.5e-3, -2.5e-3);
                Ins.Dps.Dps.Pins(VREF).SetVoltage(5);
                Ins.Dps.Dps.Pins(VREF).Connect();
                Ins.Dps.Dps.Pins(VREF).Gate.On();
                Ins.UDB.UDB.Pins("K_REF").On(); // interface Vref

                Site.Hardware.Hardware.Wait(2);
                Ins.IO.Ppmu.Pins(pinname).Disconnect();
                Ins.IO.Ppmu.Pins(pinname).Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT_IO").Disconnect();
                Ins.IO.Ppmu.Pins("VOUT_IO").Gate.Off();
                Ins.IO.Ppmu.Pins("VOUT1_22").Result(ref fullPinsData, 1, 0, 10);

                Ins.Dps.Dps.Pins("VOUT_DPS").Disconnect();
                Ins.Dps.Dps.Pins("VOUT_DPS").Gate.Off();

                string capNames = "captureData";
                string patFunction_1 = Customerdata.Arg[0].ParamValue;
                Ins.IO.Digital.Capture(patFunction_1, "VOUT1_IO,VOUT2_IO,VOUT3_IO,VOUT4_IO,VOUT5_IO,VOUT6_IO,VOUT7_IO,VOUT8_IO,VOUT9_IO,VOUT10_IO,VOUT11_IO,VOUT12_IO,VOUT13_IO,VOUT14_IO,VOUT15_IO,VOUT16_IO,VOUT17_IO,VOUT18_IO,VOUT19_IO,VOUT20_IO,VOUT21_IO,VOUT22_IO").SampleSize(capNames, 500);
                Ins.IO.Digital.SetTimingLevels(true, true, true, true, "", "", "", "", "");
                Site.Hardware.Hardware.Wait(3);
                RunPattern(patFunction_1, out SiteDouble freResult_1, true, 10);
                // The capture is declared again before the second run with the same name and size;
                // only the data from that run is read back.
                Ins.IO.Digital.Capture(patFunction_1, "VOUT1_IO,VOUT2_IO,VOUT3_IO,VOUT4_IO,VOUT5_IO,VOUT6_IO,VOUT7_IO,VOUT8_IO,VOUT9_IO,VOUT10_IO,VOUT11_IO,VOUT12_IO,VOUT13_IO,VOUT14_IO,VOUT15_IO,VOUT16_IO,VOUT17_IO,VOUT18_IO,VOUT19_IO,VOUT20_IO,VOUT21_IO,VOUT22_IO").SampleSize(capNames, 500);
                RunPattern(patFunction_1, out freResult_1, true, 10);

                //compare pins
                Ins.IO.Digital.Pins("VOUT1_22").Disconnect();

                SiteDouble capturedData = new SiteDouble();
                Ins.IO.Digital.Capture(patFunction_1, "VOUT1_IO,VOUT2_IO,VOUT3_IO,VOUT4_IO,VOUT5_IO,VOUT6_IO,VOUT7_IO,VOUT8_IO,VOUT9_IO,VOUT10_IO,VOUT11_IO,VOUT12_IO,VOUT13_IO,VOUT14_IO,VOUT15_IO,VOUT16_IO,VOUT17_IO,VOUT18_IO,VOUT19_IO,VOUT20_IO,VOUT21_IO,VOUT22_IO").Result(capNames, ref capturedData);
                Site.Hardware.Hardware.Wait(2);
                #endregion

                #region time measurement
                foreach (var i in Current.SitesInfo.SitesLoop)
                {
                    for (int j = 0; j < 22; j++)
                    {
                        fullPinsData.Item[j].SiteValue[(int)i] = 9.9E37; // replace a default value
                    }
                }
                foreach (var i in Current.SitesInfo.SitesLoop)
                {
                    for (int j = 0; j < capturedData.SiteArrayValue[(int)i].Length; j++)
                    {
                        if (capturedData.SiteArrayValue[(int)i][j] > 0)
                        {
                            for (int k = 0; k < 22; k++)
                            {
                                if (((int)capturedData.SiteArrayValue[(int)i][j] >> k & 0x1) == 1)
                                {
                                    if (j * 40e-9 < fullPinsData.Item[21 - k].SiteValue[(int)i])
                                    {
                                        fullPinsData.Item[21 - k].SiteValue[(int)i] = j * 40e-9;
                                    }
                                }
                            }
                            if (capturedData.SiteArrayValue[(int)i][j] == Math.Pow(2, 22) - 1) { break; }
                        }
                    }
                }
                Site.Result.TestLimit(fullPinsData, 0, 0, 0, "");
                #endregion

                return TEST.PASS;
            }
            catch
            {
                return TEST.FAIL;
            }
        }

        #region CalcDNL_INL v1.2 20230228
        /// <summary>
        /// Per-site static linearity from one captured ramp. Each DAC code is held for
        /// samplePerStep samples, so the capture must hold at least skipLines + 2^dacBit *
        /// samplePerStep samples or the copy loop throws. FLOW_FUNC passes 12 bits and 50
        /// samples a step: 4096 codes * 50 = 204800 samples, which plus 2364 skipped fits inside
        /// the 208800 captured.
        /// </summary>
        public void DAC_Static_DSP(PinData capDatas, int dacBit, int samplePerStep, double vrefVoltage, out SiteDouble INLs, out SiteDouble DNLs, int skipLines)
        {
            // Result slots are sized by the active-site count, while the loop below writes
            // SiteValue[item] by position in doubleListSiteValue. The capture must therefore hold
            // one entry per active site, in the same order.
            SiteDouble tmp_INLs = new SiteDouble() { SiteName = Current.SitesInfo.ActiveSites.ToArray(), SiteValue = new double[Current.SitesInfo.ActiveSites.Count] };
            SiteDouble tmp_DNLs = new SiteDouble() { SiteName = Current.SitesInfo.ActiveSites.ToArray(), SiteValue = new double[Current.SitesInfo.ActiveSites.Count] };

            // Each site entry is processed in parallel. An iteration reads only its own capture
            // and writes its own files and its own result slot, so iterations share no working
            // data.
            Parallel.For(0, capDatas.doubleListSiteValue.Count, item =>
            {
                #region caputre point begining AD/DA initial
                // Window of 2^dacBit × samplePerStep samples starting at skipLines; the copy
                // throws if the capture is shorter.
                double[] capturedData = new double[(int)Math.Pow(2, dacBit) * samplePerStep];
                double[] rampCapture = capDatas.doubleListSiteValue[item].ToArray();
                int cnt_0 = 0;
                for (int m = skipLines; m < skipLines + (int)Math.Pow(2, dacBit) * samplePerStep; m++)
                {
                    capturedData[cnt_0] = rampCapture[m];
                    cnt_0++;
                }

                #region surface data to csv, and manage
                // Each parallel body writes its own files, named by its site.
                System.IO.StreamWriter vout_2 = new System.IO.StreamWriter(@"C:\SITE\RampData_" + item + ".csv");
                vout_2.WriteLine("Index,VOUT1_Ramp");
                for (var m = 0; m < capturedData.Length; m++)
                {
                    vout_2.WriteLine(m + "," + capturedData[m] + ",");
                }
                vout_2.Close();
                #endregion
                Site.Hardware.Hardware.Wait(2);

                #region Define variables
                double INLdataVoutMax = 0;
                double DNLdataVoutMax = 0;
                double gain = 0;
                double offset = 0;
                double[] indexAverage = new double[(int)Math.Pow(2, dacBit)];
                double[] segmentDpoints = new double[(int)Math.Pow(2, dacBit)];
                DSPWave InlAfterCHange = new DSPWave();
                DSPWave INLafterSelect = new DSPWave(); // the real line select real regular codes segment
                DSPWave dacIdealWave = new DSPWave(); // ideal line
                DSPWave INLerror = new DSPWave(); // real line - ideal line
                DSPWave DNLafterSelect = new DSPWave(); // differentiate of the INL error
                #endregion
                // Only samples 30 to 49 of each code step, 20 in all, are averaged. These bounds
                // are fixed and do not follow samplePerStep, so with fewer than 50 samples per
                // step they would read into the next code.
                int ppsSkips = 30;
                int ppsTakes = 50;
                double[] stepSamples = new double[ppsTakes - ppsSkips];
                int rejectedCount = 0;
                for (int cnt_1 = 0; cnt_1 < indexAverage.Length; cnt_1++)
                {
                    for (int cnt_2 = ppsSkips; cnt_2 < ppsTakes; cnt_2++)
                    {
                        // Example with 50 samples per step: code 10 uses capturedData[530] through
                        // capturedData[549].
                        stepSamples[cnt_2 - ppsSkips] = capturedData[samplePerStep * cnt_1 + cnt_2];
                        segmentDpoints[cnt_1] = segmentDpoints[cnt_1] + capturedData[samplePerStep * cnt_1 + cnt_2];
                    }
                    // Plain mean of the 20 window samples, kept unless samples are rejected below.
                    indexAverage[cnt_1] = segmentDpoints[cnt_1] / (ppsTakes - ppsSkips);

                    for (int nn = 0; nn < ppsTakes - ppsSkips; nn++)
                    {
                        // A sample more than 0.001 below the step mean is dropped, but only for
                        // codes in four fixed windows: 501–519, 1012–1034, 2037–2058 and
                        // 3060–3081. Its value leaves the sum and the mean is taken over the
                        // remaining samples. Example: 20 samples summing 20.0, with one of 0.998
                        // rejected, give 19.002 / 19 ≈ 1.000105.
                        if (stepSamples[nn] - indexAverage[cnt_1] < -0.001 & (cnt_1 > 500 & cnt_1 < 520 || cnt_1 > 1011 & cnt_1 < 1035 || cnt_1 > 2036 & cnt_1 < 2059 || cnt_1 > 3059 & cnt_1 < 3082))
                        {
                            rejectedCount = rejectedCount + 1;
                            segmentDpoints[cnt_1] = segmentDpoints[cnt_1] - stepSamples[nn];
                        }
                    }
                    if (rejectedCount > 0)
                    {
                        indexAverage[cnt_1] = segmentDpoints[cnt_1] / (ppsTakes - ppsSkips - rejectedCount);
                        // rejectedCount is reset only when it was used, so it always starts each code
                        // at zero.
                        rejectedCount = 0;
                    }

                }

                // The wave takes the indexAverage array itself, not a copy.
                InlAfterCHange.Data = indexAverage;
                // Each site gets its own set of CSV files: the means of all codes here, then the
                // selected means, the INL error and the DNL, the last two in LSB.
                StreamWriter vout_4 = new StreamWriter(@"C:\SITE\selectedData_" + item + ".csv");
                vout_4.WriteLine("Index,VOUT");
                for (int i = 0; i < InlAfterCHange.Data.Length; i++)
                {
                    vout_4.WriteLine(i + "," + InlAfterCHange.Data[i] + ",");
                }
                vout_4.Close();

                // Keeps codes 50 to 4049, 4000 means in all. With dacBit below 12 there are fewer
                // than 4050 codes and Select throws.
                INLafterSelect = InlAfterCHange.Select(50, 4000); // Drop off the abnormal data
                // span is the last kept mean minus the first, and lsb spreads it over the 3999
                // steps. Example: 0.05 V and 4.95 V give a span of 4.9 and an lsb of about
                // 0.001225 V. lsb scales every INL and DNL figure below.
                double span = INLafterSelect.ElementLite(INLafterSelect.SampleSize - 1) - INLafterSelect.ElementLite(0);
                double lsb = span / (INLafterSelect.SampleSize - 1);

                // The fit uses the kept means as they are, before any replacement below.
                DAC_Best_Fit_Line(INLafterSelect, span, ref offset, ref gain); // offset & gain

                // Samples the fitted line at the same abscissa used in the fit, t = i × span /
                // 3999, so ideal value i = offset + gain × t.
                dacIdealWave.Data = dacIdealWave.CreateRamp(offset, gain * span / (INLafterSelect.SampleSize - 1), INLafterSelect.SampleSize); // creation of ideal wave
                StreamWriter vout_5 = new StreamWriter(@"C:\SITE\INL_1_" + item + ".csv");
                vout_5.WriteLine("Index,VOUT1_INL");
                for (int i = 0; i < INLafterSelect.Data.Length; i++)
                {
                    vout_5.WriteLine(i + "," + INLafterSelect.Data[i] + ",");
                }
                vout_5.Close();
                // Any code lower than the one before it is overwritten in place with the ideal
                // value, and a message is logged. The check for the next code then compares
                // against the replaced value. The fit above already used the original values.
                for (int i = 1; i < INLafterSelect.Data.Count(); i++) // jump falling edge
                {
                    if (INLafterSelect.Data[i - 1] - INLafterSelect.Data[i] > 0)
                    {
                        INLafterSelect.Data[i] = dacIdealWave.Data[i]; // Replace the previous one
                        Site.Result.Message("step " + i.ToString() + ": " + "Replace with ideal point.");
                    }
                }
                // INL error in volts is the measured value minus the ideal; DNL is its forward
                // difference, 3999 values for 4000 codes.
                INLerror = INLafterSelect.Subtract(dacIdealWave);
                DNLafterSelect = INLerror.Differentiate;
                StreamWriter vout_3 = new StreamWriter(@"C:\SITE\INL_2_" + item + ".csv");
                vout_3.WriteLine("Index,VOUT1_INL");
                for (int i = 0; i < INLerror.Data.Length; i++)
                {
                    // The files hold the errors in LSB; the arrays themselves stay in volts.
                    vout_3.WriteLine(i + "," + INLerror.Data[i] / lsb + ",");
                }
                vout_3.Close();
                StreamWriter vout_6 = new StreamWriter(@"C:\SITE\DNL_2_" + item + ".csv");
                vout_6.WriteLine("Index,VOUT1_DNL");
                for (int i = 0; i < DNLafterSelect.Data.Length; i++)
                {
                    vout_6.WriteLine(i + "," + DNLafterSelect.Data[i] / lsb + ",");
                }
                vout_6.Close();

                // Largest absolute error in LSB. Example: a worst INL error of 0.0006 V with an
                // lsb of 0.001225 V gives about 0.49.
                INLdataVoutMax = INLerror.Abs.Divide(lsb).CalcMaximumValue; // changing the compare indicator of INL
                DNLdataVoutMax = DNLafterSelect.Abs.Divide(lsb).CalcMaximumValue;

                // Slots are filled by site-entry index. Parallel.For returns only after every
                // iteration has ended, so the arrays are complete when they are assigned to the
                // out parameters.
                tmp_INLs.SiteValue[item] = INLdataVoutMax;
                tmp_DNLs.SiteValue[item] = DNLdataVoutMax;

                #endregion caputre point end
            });
            INLs = tmp_INLs;
            DNLs = tmp_DNLs;
        }

        /// <summary>
        /// Sets each group relay from its flag, waits 5 and reads MesPin with 32 samples. The ref
        /// argument is replaced by a new PinsData, so the object the caller passed in is discarded.
        /// </summary>
        private void VREFSERON(bool KGroup1, bool KGroup2, bool KGroup3, string MesPin, ref PinsData VoutFSE)
        {
            if (KGroup1) { Ins.UDB.UDB.Pins(K_VOUT_Group1).On(); } else { Ins.UDB.UDB.Pins(K_VOUT_Group1).Off(); };
            if (KGroup2) { Ins.UDB.UDB.Pins(K_VOUT_Group2).On(); } else { Ins.UDB.UDB.Pins(K_VOUT_Group2).Off(); };
            if (KGroup3) { Ins.UDB.UDB.Pins(K_VOUT_Group3).On(); } else { Ins.UDB.UDB.Pins(K_VOUT_Group3).Off(); };
            Site.Hardware.Hardware.Wait(5);
            VoutFSE = new PinsData();
            Ins.Dps.Dps.Pins(MesPin).Result(ref VoutFSE, 32, 0, 10);
        }

        /// <summary>
        /// Ordinary least-squares fit of v = gain × t + offset, with t spaced evenly from 0 to fsr
        /// across the samples. Example: t = 0, 1, 2 and v = 1, 3, 5 give sums 3, 9, 5 and 13, so
        /// gain = (3·13 − 3·9) / (3·5 − 9) = 2 and offset = 3 − 2·1 = 1. For a perfectly straight
        /// capture with fsr equal to its span, gain is 1 and offset is the first sample.
        /// </summary>
        private void DAC_Best_Fit_Line(DSPWave capSamples, double fsr, ref double offset, ref double gain)
        {
            // ideal line y = gain * t + offset
            double sumT, sumV, sumT2, sumTV;
            int sampleSize;
            // dacIdealWave here only supplies CreateRamp, which does not read the wave's data.
            DSPWave dacIdealWave = new DSPWave(); // ideal line
            DSPWave abscissa = new DSPWave();

            sampleSize = capSamples.SampleSize;
            // Needs at least two samples. With one, the spacing divides by zero and the gain
            // denominator becomes zero, giving non-finite results.
            abscissa.Data = dacIdealWave.CreateRamp(0, fsr / (sampleSize - 1), sampleSize); // ideal line
            sumT = abscissa.CalcSum();
            sumV = capSamples.CalcSum();
            sumT2 = abscissa.Square.CalcSum();
            sumTV = abscissa.Multiply(capSamples).CalcSum();
            gain = (sampleSize * sumTV - sumT * sumV) / (sampleSize * sumT2 - sumT * sumT);
            // offset is the mean of v minus gain times the mean of t.
            offset = sumV / sampleSize - gain * sumT / sampleSize;
        }
        #endregion
        #endregion
    }
}
