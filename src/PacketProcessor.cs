/*
 * Base class for a family of race packet decoders, plus a factory that picks one from a
 * configuration code. ProcessPacket checks a packet's length, race ID and live/replay match, then
 * stores the packet ID in the shared PID field. It dispatches by that ID to the abstract per-type
 * handlers that subclasses implement, and sends unmatched IDs to PromptedProcessPacket. Handlers
 * run after PID is set, so subclasses can read it while decoding. WriteBinary runs the matching
 * writers in a fixed order into one BinaryGenerator, and static helpers decode big-endian 32-bit
 * position values.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class PacketProcessor
{
    /// <summary>
    /// 2^31 is the offset subtracted from unsigned 32-bit fields to recover signed values.
    /// </summary>
    protected const Int64 two31 = 2147483648;
    /// <summary>
    /// 2^15 is the matching offset for signed 16-bit fields.
    /// </summary>
    protected const int two15 = 32768;
    /// <summary>
    /// Packet ID of the packet being processed; ProcessPacket sets it before any handler runs, and
    /// the next call overwrites it.
    /// </summary>
    protected byte PID;
    /// <summary>
    /// Race ID read from the last packet checked by CheckRaceID.
    /// </summary>
    protected int RID;
    protected int HeartBeat;
    protected int Undefined = 255;
    /// <summary>
    /// Packet ID values compared against byte 0 in ProcessPacket.
    /// </summary>
    protected int CourseInfo = 1;
    protected int Wind = 2;
    protected int Boat = 3;
    protected int RoundingTime = 4;
    protected int Mark = 5;
    protected int AdvantageLine = 6;
    protected int Penalty = 7;
    protected int StateNotification = 8;
    protected int Message = 9;
    protected int CourseBoundary = 16;
    protected int Audio = 10;
    protected int WindPacket = 190;
    protected int RankingPacket = 224;
    public bool Reduce { get; set; }
    protected abstract void ProcessWindPointPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool PromptedProcessPacket(YachtRace race, byte[] packet, bool processForward);
    public virtual bool ProcessPacket(YachtRace race, byte[] packet, bool processForward, bool bIsLiveData) {
        // A packet needs at least the ID byte and the two race ID bytes read next.
        if (packet.Length < 3)
            return false;
        PID = packet[0];

        // The race ID is always read, but packet ID 186 passes whatever race it names.
        if (!CheckRaceID(race, packet, bIsLiveData) && PID != 186) { return false; }

        // RACE TYPES Live VS Replay

        if (race.bIsLiveRace != bIsLiveData) {
            // Race types do not match.
            return false; // DO NOT TRY TO PROCESS THE PACKET.
        }
        
        // Each match calls one handler. The handlers' own boolean results are not passed on, so
        // any packet that gets this far returns true.
        if (PID == CourseInfo) {
            ProcessCourseinfoPacket(race, packet, processForward);
        } else if (PID == Wind) {
            ProcessWindPacket(race, packet, processForward);
        } else if (PID == Boat) {
            ProcessBoatPacket(race, packet, processForward);
        } else if (PID == RoundingTime) {
            ProcessRoundingTimePacket(race, packet, processForward);
        } else if (PID == Mark) {
            ProcessBuoyPacket(race, packet, processForward);
        } else if (PID == AdvantageLine) {
            ProcessAdvantageLinePacket(race, packet, processForward);
        } else if (PID == Penalty) {
            ProcessPenaltyPacket(race, packet, processForward);
        } else if (PID == StateNotification) {
            ProcessStateNotificationsPacket(race, packet, processForward);
        } else if (PID == Message) {
            ProcessMessagePacket(race, packet, processForward);
        } else if (PID == CourseBoundary) {
            ProcessCourseBoundaryPacket(race, packet, processForward);
        }
        else {
            // Any other ID, including the WindPacket and RankingPacket codes above, goes to the
            // subclass hook.
            PromptedProcessPacket(race, packet, processForward);
        }		
        return true;
    }

    protected virtual bool CheckRaceID(YachtRace race, byte[] packet, bool bIsLiveData) {
        // Stores the ID in RID as a side effect before comparing.
        RID = GetRaceIDFromPacket(packet);
        return RID == race.ID;
    }
    public virtual int GetRaceIDFromPacket(byte[] packet) {
        // Bytes 1 and 2 form a big-endian 16-bit ID; for example, 0x01 and 0x2C give 300.
        return (int)((packet[1] << 8) | packet[2]);
    }

    public void WriteBinary(YachtRace race, string filename) {
        // The writers run in this order on one generator, which is closed only after the last of
        // them; message packets have no writer here.
        BinaryGenerator bg = new BinaryGenerator(filename);
        WriteCourseinfoPackets(bg, race);
        WriteBoatPackets(bg, race);
        WriteRoundingTimePackets(bg, race);
        WriteBuoyPackets(bg, race);
        WriteWindPackets(bg, race);
        WriteCourseBoundaryPackets(bg, race);
        WriteAdvantageLinePackets(bg, race);
        WritePenaltyPackets(bg, race);
        WriteStateNotificationsPackets(bg, race);
        bg.Close();
    }

    protected abstract bool ProcessCourseinfoPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessWindPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessBoatPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessRoundingTimePacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessBuoyPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessAdvantageLinePacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessPenaltyPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessStateNotificationsPacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessMessagePacket(YachtRace race, byte[] packet, bool processForward);
    protected abstract bool ProcessCourseBoundaryPacket(YachtRace race, byte[] packet, bool processForward);

    protected abstract void WriteCourseinfoPackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteWindPackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteBoatPackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteRoundingTimePackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteBuoyPackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteAdvantageLinePackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WritePenaltyPackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteStateNotificationsPackets(BinaryGenerator bg, YachtRace race);
    protected abstract void WriteCourseBoundaryPackets(BinaryGenerator bg, YachtRace race);


        /// <summary>
        /// Maps a configuration code to a processor type. "MIROVIA2" maps to ACUPV2, and any
        /// unrecognised code, null included, gives NONE.
        /// </summary>
        public static PacketProcessorType GetPacketProcessorType(string enumCode) {
        PacketProcessorType ppt;
        switch (enumCode) {
            case "MIROVIA":
                ppt = PacketProcessorType.MIROVIA;
                break;
            case "MIROVIA2":
                ppt = PacketProcessorType.ACUPV2;
                break;
            case "STAR":
                ppt = PacketProcessorType.STAR;
                break;
            case "STAR1":
                ppt = PacketProcessorType.STAR1;
                break;
            case "NORMAL":
                ppt = PacketProcessorType.NORMAL;
                break;
            case "TORRONIX":
                ppt = PacketProcessorType.TORRONIX;
                break;
            case "PROCESSORU4":
                ppt = PacketProcessorType.PROCESSORU4;
                break;
            case "PROCESSORU5":
                ppt = PacketProcessorType.PROCESSORU5;
                break;
            default:
                ppt = PacketProcessorType.NONE;
                break;
        }
        return ppt;
    }

    /// <summary>
    /// Builds the processor for a type. NORMAL and NONE have no case, so callers receive null for
    /// them.
    /// </summary>
    public static PacketProcessor GetPacketProcessor(PacketProcessorType pProc) {
		switch (pProc) {
			case PacketProcessorType.MIROVIA:
				return new MiroViaPacketProcessor();
			case PacketProcessorType.ACUPV2:
				return new MiroViaPacketProcessorV2();
			case PacketProcessorType.STAR:
                return new StarClassPacketProcessor();
            case PacketProcessorType.STAR1:
                return new StarClassPacketProcessorOld();
            case PacketProcessorType.TORRONIX:
                return new TorronixPacketProcessor();
            case PacketProcessorType.PROCESSORU4:
                return new PacketProcessorU4();
            case PacketProcessorType.PROCESSORU5:
                return new PacketProcessorU5();
            default:
				return null;
		}
	}
    /// <summary>
    /// Inverse of GetPacketProcessorType: each name returned here maps back to the same type there.
    /// </summary>
    public static string GetPacketProcessorName(PacketProcessorType pProc) {
        switch (pProc) {
            case PacketProcessorType.MIROVIA:
                return "MIROVIA";
            case PacketProcessorType.ACUPV2:
                return "MIROVIA2";
            case PacketProcessorType.STAR:
                return "STAR";
            case PacketProcessorType.STAR1:
                return "STAR1";
            case PacketProcessorType.NORMAL:
                return "NORMAL";
            case PacketProcessorType.TORRONIX:
                return "TORRONIX";
            case PacketProcessorType.PROCESSORU4:
                return "PROCESSORU4";
            case PacketProcessorType.PROCESSORU5:
                return "PROCESSORU5";
            case PacketProcessorType.NONE:
                return "NONE";
            default:
                return "NONE";
        }
    }

    public static float BitPosition(byte[] packet) {
        // 4 byte big-endian position value, offset by 2^31
        UInt32 temp = (UInt32)((packet[0] << 24) | (packet[1] << 16) | (packet[2] << 8) | packet[3]);
        // Subtracting the Int64 offset widens the value to a signed long, so raw values below 2^31
        // become negative. With the /1000 scale, bytes 80 00 03 E8 give 1.0 and 7F FF FC 18 give
        // -1.0.
        return (float)(temp - two31) / 1000.0f;
    }
    /// <summary>
    /// Same decoding as BitPosition but in double with a 10^7 scale, so bytes 80 98 96 80 give 1.0.
    /// </summary>
    public static double U5BitPosition(byte[] packet) {
        // 4 byte big-endian position value, offset by 2^31
        UInt32 temp = (UInt32)((packet[0] << 24) | (packet[1] << 16) | (packet[2] << 8) | packet[3]);
        return (temp - two31) / 10000000.0;
    }

    /// <summary>
    /// Returns the raw big-endian value with no offset or scale. The cast keeps the bit pattern
    /// even when the top byte's shift makes the int negative.
    /// </summary>
    public static uint BitNumber(byte[] packet) {
        return (UInt32)((packet[0] << 24) | (packet[1] << 16) | (packet[2] << 8) | packet[3]);
    }

    /// <summary>
    /// Configures a yacht from a key whose bit layout each subclass decodes.
    /// </summary>
    public abstract void SetupYacht(YachtController yc,  int key);
}
