/*
 * Splits LIN diagnostic requests into 8-byte single, first and consecutive frames and reassembles
 * responses frame by frame. In every frame, byte 0 is the NAD and byte 1 the PCI with its type in
 * the high nibble. Each call to GetDiagDataByReceptionRunTask feeds one received frame to a
 * three-state machine. A flow-control frame is decoded at once; otherwise a first or single frame
 * sets the expected length and count of consecutive frames, later frames are stored, and when
 * enough have arrived the method recurses to join and trim the payload. The state, the stored
 * frames and the counts are kept in fields between calls, so one instance tracks one reception at
 * a time.
 */
namespace LORREVEX.Controlling
{
    using System;
    using System.Collections.Generic;
    using LORREVEX.Model;

    public class LINDiagnosticLayer
    {
        private bool isFinished;

        public const int CLEAR_TO_SEND = 0x0a;
        public const byte LIN_DIAG_REQ_ID = 0x3c;
        public const byte LIN_DIAG_RES_ID = 0x3d;
        public const int OVERFLOW = 30;
        public const int WAIT = 20;

        private const int CONSECUTIVE_FRAME_MAX_PDU = 6;
        private const int FIRST_FRAME_MAX_PDU = 4;
        private const int SINGLE_FRAME_MAX_PDU = 5;
        /// <summary>
        /// PCI type values, read from and written to the high nibble of byte 1.
        /// </summary>
        private const int TYPE_CF = 0x02;
        private const int TYPE_FC = 0x03;
        private const int TYPE_FF = 0x01;
        private const int TYPE_SF = 0x00;

        /// <summary>
        /// The length from the first or single frame; it counts the SID as well.
        /// </summary>
        private int dataSize;
        /// <summary>
        /// Consecutive frames accepted so far; a single frame sets it to 1.
        /// </summary>
        private int frameCounter;
        private ReceptionStateMachineEnum fsm;
        private int numberOfCfReceptionFrames;
        /// <summary>
        /// Holds the first or single frame at index 0, then consecutive frames in arrival order.
        /// </summary>
        private readonly List<byte[]> recList = new List<byte[]>();

        #region properties
        
        /// <summary>
        /// True after a single frame starts a reception; cleared when the reception completes.
        /// </summary>
        public bool SingleFrameDetected { get; set; }

        #endregion

        public LINDiagnosticLayer()
        {
            StartDiagReception();
        }

        /// <summary>
        /// Builds a new array of the first array's bytes followed by the second's; neither input
        /// changes.
        /// </summary>
        public byte[] Concardinate(byte[] firstArray, byte[] secondArray)
        {
            var newList = new List<byte>();
            newList.AddRange(firstArray);
            newList.AddRange(secondArray);
            return newList.ToArray();
        }

        /// <summary>
        /// Frames for another NAD return empty data, not finished, with flow-control values -1 and
        /// the state unchanged. A flow-control frame (type 3) fills the three flow-control values
        /// and leaves the state alone. An empty array throws, as byte 0 is read first.
        /// </summary>
        public DiagnosticsData GetDiagDataByReceptionRunTask(byte nad, byte[] recData)
        {
            int fcStatus = -1;
            int blockSize = -1;
            int sepTime = -1;
            byte[] diagData = new byte[0];

            var allCfFrames = new List<byte[]>();

            // FC FRAME DETECTION
            byte flowStatusByte = 0;
            byte blockSizeByte = 0;
            byte sepTimeByte = 0;



            if (recData[0] != nad) return new DiagnosticsData(diagData, false, fcStatus, blockSize, sepTime);
            if (recData.Length > 1 && ((recData[1] & 0xf0) >> 4) == TYPE_FC)
            {
                GetFlowControlPCI(recData, out flowStatusByte, out blockSizeByte, out sepTimeByte);
                fcStatus = flowStatusByte;
                blockSize = blockSizeByte;
                sepTime = sepTimeByte;

            }

            // DIAG FRAME DETECTION
            else
            {
                switch (fsm)
                {
                    case ReceptionStateMachineEnum.WAIT_FOR_FIRST_FRAME:
                        isFinished = false;
                        // Returns -1 for consecutive or other frame types, so a stray consecutive
                        // frame while waiting for a start is ignored.
                        dataSize = GetLengthOfSegmentetFrame(nad, recData);
                        SingleFrameDetected = false;

                        if (dataSize != -1)
                        {
                            // dataSize counts the SID, as do the first frame's five bytes: 12
                            // bytes give ceil((12-5)/6) = 2 CFs. A single frame needs none.
                            numberOfCfReceptionFrames = recData[1] >> 4 == TYPE_SF ? 0 : getNeccessarayNumberOfCfFrames(dataSize);

                            recList.Clear();
                            recList.Add(recData);

                            frameCounter = 0;

                            fsm = ReceptionStateMachineEnum.WAIT_FOR_COMPLETION;

                            // A single frame counts as 1 against an expected 0, so the completion
                            // check passes on the next frame for this NAD, not on this call.
                            SingleFrameDetected = numberOfCfReceptionFrames == 0;
                        
                            if (SingleFrameDetected)
                                frameCounter++;

                        }
                        break;
                    case ReceptionStateMachineEnum.WAIT_FOR_COMPLETION:
                        isFinished = false;

                        if (StoreDiagRecData(nad, recData, recList) == 1)
                        {
                            frameCounter++;
                        }

                        if (frameCounter >= numberOfCfReceptionFrames)
                        {
                            fsm = ReceptionStateMachineEnum.RECEPTION_COMPLETE;
                            // The one-byte array {nad} passes the NAD check, is too short for the
                            // flow-control check, and reaches RECEPTION_COMPLETE, which does not
                            // read it; the caller gets the assembled data from this same call.
                            return GetDiagDataByReceptionRunTask(nad, new byte[] { nad });
                        }

                        break;
                    case ReceptionStateMachineEnum.RECEPTION_COMPLETE:
                        isFinished = true;

                        diagData = getDiagDataFromFfFrame(recList);

                        if (!SingleFrameDetected)
                        {

                            // The first frame is dropped so only consecutive frames are sorted by
                            // sequence number.
                            recList.RemoveAt(0);
                            SortDiagCfFrames(recList, out allCfFrames);

                            diagData = Concardinate(diagData, getDiagDataFromCfFrames(allCfFrames));
                        }
                        fsm = ReceptionStateMachineEnum.WAIT_FOR_FIRST_FRAME;
                        SingleFrameDetected = false;

                        // Removes padding: with dataSize 12 the first frame gives 5 bytes and two
                        // consecutive frames 12 more, 17 in all, cut to 12.
                        var slicedData = new byte[dataSize];
                        for (int i = 0; i < slicedData.Length; i++) 
                        {
                            slicedData[i] = diagData[i];
                        }
                        diagData = slicedData;
                        
                        break;
                }
            }

            return new DiagnosticsData(diagData, isFinished, fcStatus, blockSize, sepTime);

        }

        public List<byte[]> GetDiagDataForTransmission(byte nad, byte sid, byte[] data)
        {
            return GetDiagDataForTransmission(nad, sid, data, data.Length);
        }

        /// <summary>
        /// Expects the layout NAD, SID, data; an array of fewer than two bytes throws.
        /// </summary>
        public List<byte[]> GetDiagDataForTransmission(byte[] data)
        {
            var list = new List<byte>(data);
            byte nad = list[0];
            byte sid = list[1];
            list.RemoveAt(0);
            list.RemoveAt(0);
            byte[] body = list.ToArray();
            return GetDiagDataForTransmission(nad, sid, body);
        }
        
        /// <summary>
        /// Sizes outside 0 to 4095 or null data give an empty list. Sizes up to 5 fit one single
        /// frame; larger ones give a first frame and consecutive frames.
        /// </summary>
        public List<byte[]> GetDiagDataForTransmission(byte nad, byte sid, byte[] data, int size)
        {
            bool isSizeValid = size <= 16 * 256 - 1 && size >= 0;
            bool isArrayValid = data != null;

            var transmissionData = new List<byte[]>();

            if (!isSizeValid || !isArrayValid)
                return transmissionData;

            // The first frame carries data[0] to data[3], so copying resumes at 4;
            // dataForConsCounter is the 1-based position in data of the byte being placed, and
            // positions past size become 0xFF. With size 7 one consecutive frame holds positions 5
            // to 7 and three 0xFF bytes.
            int dataCounter = 4;
            int dataForConsCounter = 1 + 4;
            byte[] tmpArray = new byte[6];

            if (size > 5)
            {
                // size + 1 adds the SID to the length, so 11 data bytes give 12 and two
                // consecutive frames.
                int neccessaryCfFrames = getNeccessarayNumberOfCfFrames(size + 1);

                transmissionData.Add(buildDiagFirstFrame(nad, sid, data, size));

                // Sequence numbers start at 1; createPci wraps them modulo 16, so the 16th
                // consecutive frame carries 0.
                for (int i = 1; i <= neccessaryCfFrames; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        if (dataCounter < data.Length)
                        {
                            tmpArray[j] = data[dataCounter++];
                        }

                        if (dataForConsCounter > size)
                        {
                            tmpArray[j] = 0xFF;
                        }

                        dataForConsCounter++;
                    }

                    transmissionData.Add(buildConsecutiveFrame(nad, tmpArray, i));

                }
            }
            else
            {
                transmissionData.Add(buildDiagSingleFrame(nad, sid, data, size));
            }

            return transmissionData;
        }

        /// <summary>
        /// Orders consecutive frames by the low nibble of byte 1 and removes them from table as it
        /// goes. Under 16 frames it scans for numbers 1 to 15. With 16 or more it takes one frame
        /// each for 1 to 15, then cycles 0, 1, 2 and so on: 17 frames numbered 1 to 15, 0, 1 come
        /// out in that order. Only the second branch sets status to 1; the reception path ignores
        /// it.
        /// </summary>
        public int SortDiagCfFrames(List<byte[]> table, out List<byte[]> sortedTable)
        {
            int status = -1;
            int frameCount = 0;
            int tableSize = table.Count;
            sortedTable = new List<byte[]>();
            byte[] diagCfFrame = table[0];

            if (table.Count < 0x10)
            {
                // FFF 1-9
                for (int j = 1; j < 0x10; j++)
                {
                    // Go through all CF Frames
                    for (int i = 0; i < table.Count; i++)
                    {
                        diagCfFrame = table[i];
                        // If the PCI is our looking fot value add it to our "sortedTable"
                        if ((diagCfFrame[1] & 0x0f) == j)
                        {
                            sortedTable.Add(table[i]);
                            table.RemoveAt(i);
                            frameCount++;
                        }
                    }
                }
            }
            else
            {
                //FF 10-15
                for (int j = 0x01; j < 0x10; j++)
                {
                    for (int i = 0; i < table.Count; i++)
                    {
                        diagCfFrame = table[i];
                        if ((diagCfFrame[1] & 0x0f) == j)
                        {
                            sortedTable.Add(table[i]);
                            table.RemoveAt(i);
                            frameCount++;
                            break;
                        }
                    }
                }

                //0 - xx
                for (int j = 0x00; frameCount < tableSize; j = j >= 0x0F ? 0 : j + 1)
                {
                    for (int i = 0; i < table.Count; i++)
                    {
                        diagCfFrame = table[i];
                        if ((diagCfFrame[1] & 0x0f) == j)
                        {
                            sortedTable.Add(table[i]);
                            table.RemoveAt(i);
                            frameCount++;
                            break;
                        }
                    }
                }

                if (frameCount == tableSize)
                {
                    status = 1;
                }
                else
                {
                    status = -1;
                }
            }

            return status;
        }

        /// <summary>
        /// Only the state is reset; the counters and stored frames are overwritten when the next
        /// first or single frame arrives.
        /// </summary>
        public void StartDiagReception()
        {
            fsm = ReceptionStateMachineEnum.WAIT_FOR_FIRST_FRAME;
        }

        /// <summary>
        /// Accepts only frames for this NAD whose high nibble is 2 (consecutive), appends them to
        /// the given list and returns 1; otherwise -1 and the list is unchanged.
        /// </summary>
        public int StoreDiagRecData(byte nad, byte[] recData, List<byte[]> listOfReceivedData)
        {
            int status = -1;

            if (recData[0] != nad) return status;
            if (((recData[1] & 0xf0) != 0x20)) return status;

            listOfReceivedData.Add(recData);
            status = 1;

            return status;

        }

        #region private methods

        /// <summary>
        /// The 255 defaults are always overwritten: flow status is the low nibble of byte 1, block
        /// size byte 2, separation time byte 3. Frames shorter than 4 bytes throw.
        /// </summary>
        protected void GetFlowControlPCI(byte[] flowcontrolFrame, out byte flowStatus, out byte blocksize, out byte separationTime)
        {
            flowStatus = 255;
            blocksize = 255;
            separationTime = 255;

            flowStatus = (byte)(flowcontrolFrame[1] & 0x0F);
            blocksize = flowcontrolFrame[2];
            separationTime = flowcontrolFrame[3];
        }

        /// <summary>
        /// A first frame yields a 12-bit length from the low nibble of byte 1 and all of byte 2, so
        /// 0x10 0x0C gives 12; a single frame yields its low nibble, so 0x06 gives 6. Other types
        /// or another NAD give -1.
        /// </summary>
        protected int GetLengthOfSegmentetFrame(byte nad, byte[] data)
        {
            int length = -1;

            int type = -1;

            if (data[0] != nad) return length;
            type = ((data[1] & 0xF0) >> 4);

            if (type == TYPE_FF)
            {
                length = ((data[1] & 0x0F) << 8) | data[2];
            }
            else if (type == TYPE_SF)
            {
                length = data[1] & 0x0F;
            }

            return length;
        }

        /// <summary>
        /// Copies six bytes of data into bytes 2 to 7 after the NAD and PCI, so data must hold at
        /// least six bytes.
        /// </summary>
        private byte[] buildConsecutiveFrame(byte nad, byte[] data, int frameCounter)
        {
            byte[] consFrame = new byte[8];
            consFrame[0] = nad;
            consFrame[1] = (byte)createPci(TYPE_CF, 0, frameCounter);

            for (int i = 2; i < consFrame.Length; i++)
            {
                consFrame[i] = data[i - 2];
            }

            return consFrame;
        }

        /// <summary>
        /// Bytes 4 to 7 take data[0] to data[3]; with size 11 the length is 12, giving PCI 0x10 and
        /// byte 2 0x0C.
        /// </summary>
        private byte[] buildDiagFirstFrame(byte nad, byte sid, byte[] data, int size)
        {
            byte[] firstFrame = new byte[8];
            firstFrame[0] = nad;
            firstFrame[1] = (byte)createPci(TYPE_FF, size + 1, 0);
            // The length counts the SID too: its high nibble is in the PCI, its low byte in byte 2.
            firstFrame[2] = (byte)((size + 1) & 0xFF);
            firstFrame[3] = sid;

            for (int i = 4; i < firstFrame.Length; i++)
            {
                firstFrame[i] = data[i - 4];
            }

            return firstFrame;
        }

        /// <summary>
        /// The PCI length is size + 1 for the SID, and unused bytes are 0xFF: size 2 gives 0x03,
        /// SID, two data bytes, three 0xFF. Sizes over 5 return an unfilled array.
        /// </summary>
        private byte[] buildDiagSingleFrame(byte nad, byte sid, byte[] data, int size)
        {
            byte[] sFrame = new byte[8];

            if (size > 5) return sFrame;

            sFrame[0] = nad;
            sFrame[1] = (byte)createPci(TYPE_SF, size + 1, 0);
            sFrame[2] = sid;

            for (int i = 3; i < sFrame.Length; i++)
            {
                if (i < size + 3)
                {
                    sFrame[i] = data[i - 3];
                }
                else
                {
                    sFrame[i] = 0xff;
                }

            }

            return sFrame;
        }

        /// <summary>
        /// Creates the pci!
        /// 
        /// Type 0 = Single Frame
        /// Type 1 = First Frame
        /// Type 2 = Consecutive Frame
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="numberOfData"></param>
        /// <param name="frameCounter"></param>
        /// <returns>Returns a signed byte! With the right value</returns>
        private int createPci(int type, int numberOfData, int frameCounter)
        {
            // An unknown type leaves -1.
            int PCI = -1;
            switch (type)
            {
                case 0:
                    PCI = (byte)((0x0F) & numberOfData);
                    break;

                case 1:
                    // Bits 8 to 11 of the length go into the low nibble, so a length of 0x10C
                    // gives 0x11.
                    PCI = 0x10 + (((numberOfData) & 0x0F00) >> 8);
                    break;

                case 2:
                    PCI = 0x20 + ((frameCounter % 16) & 0x0F);
                    break;
            }

            return PCI;
        }

        /// <summary>
        /// Bytes 2 to 7 of each frame are appended in list order, padding included; reusing
        /// tmpArray is fine because Concardinate copies into a new array.
        /// </summary>
        private byte[] getDiagDataFromCfFrames(List<byte[]> sortetList)
        {
            int counter = 0;
            byte[] databytes = new byte[0];
            byte[] tmpArray = new byte[6];

            //Alle tmpArrays Concardinaten
            foreach (byte[] data in sortetList)
            {
                counter = 0;
                for (; counter < 6; counter++)
                {
                    tmpArray[counter] = data[counter + 2];
                }

                databytes = Concardinate(databytes, tmpArray);
            }

            return databytes;
        }

        /// <summary>
        /// A single frame yields bytes 2 to 7 (SID plus up to five data bytes); a first frame
        /// yields bytes 3 to 7 (SID plus four data bytes).
        /// </summary>
        private byte[] getDiagDataFromFfFrame(List<byte[]> sList)
        {
            byte[] l;
            if (SingleFrameDetected)
            {
                l = new byte[6];

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] = sList[0][i + 2];
                }
            }
            else
            {
                l = new byte[5];

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] = sList[0][i + 3];
                }
            }
            return l;
        }

        /// <summary>
        /// The length includes the SID; the first frame carries five such bytes and each
        /// consecutive frame six, so 18 gives ceil(13 / 6) = 3.
        /// </summary>
        private int getNeccessarayNumberOfCfFrames(int size)
        {
            if (size <= 5)  
            {
                return 0;
            }

            size = size - 5;
            double result = Math.Ceiling((double)size / 6);

            return (int)result;
        }

        #endregion

        /// <summary>
        /// Moves from waiting for a start, to collecting consecutive frames, to assembling, then
        /// back to waiting.
        /// </summary>
        private enum ReceptionStateMachineEnum
        {
            WAIT_FOR_FIRST_FRAME, WAIT_FOR_COMPLETION, RECEPTION_COMPLETE
        } ;
    }
}
