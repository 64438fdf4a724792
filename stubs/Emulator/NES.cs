// Stand-in for the emulator core (vNESLight.Core.NES and its parts cpu, ppu, papu, rom, kbJoy1).
// It does not run the game's code: init reads the ROM from isolated storage into rom and refuses a
// bad iNES header (rom then stays empty); each cpu.emulate() advances one frame, reads the pad
// through kbJoy1, keeps the pad and a scroll position in the work RAM and, unless FrameSkip, draws
// a 256x240 RGB565 picture made from the ROM's tiles, scrolled by the pad's arrows and tinted by
// its other buttons. The battery RAM counts the frames played; rom.closeRom() writes it to the SRAM
// path. The phone host hears (HostOutput) when the pad the game reads changes and when the sound
// starts or stops.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using vNESLight.Input;

namespace vNESLight.Core
{
    public partial class NES
    {
        /// <summary>Pad buttons as bits of the pad byte (Ram[RamPad]), in the order the pad reports them (as PadButton).</summary>
        public const int PadA = (int)PadButton.A, PadB = (int)PadButton.B, PadSelect = (int)PadButton.Select,
            PadStart = (int)PadButton.Start, PadUp = (int)PadButton.Up, PadDown = (int)PadButton.Down,
            PadLeft = (int)PadButton.Left, PadRight = (int)PadButton.Right;

        public const int WorkRamSize = 2048;
        /// <summary>Work RAM addresses the stand-in keeps its state in.</summary>
        public const int RamPad = 0, RamScrollX = 1, RamScrollY = 2;

        public CPU cpu;
        public PPU ppu;
        public PAPU papu;
        public ROM rom;
        public KbInputHandler kbJoy1;

        /// <summary>The console's 2 KiB work RAM.</summary>
        public byte[] Ram = new byte[WorkRamSize];

        public bool IsDestroyed { get; private set; }

        /// <summary>Frames emulated since init or the last reset (restored by a state load).</summary>
        public long FrameCount { get; internal set; }

        public NES()
        {
            cpu = new CPU(this);
            ppu = new PPU(this);
            papu = new PAPU();
            kbJoy1 = new KbInputHandler();
        }

        /// <summary>Loads the ROM at romPath (isolated storage) and the battery RAM from sramPath if it exists.</summary>
        public void init(string romPath, string sramPath)
        {
            rom = new ROM(romPath, sramPath);
            rom.Load();
            papu.init();
            Reset();
        }

        /// <summary>Reads the ROM file again and starts the game over; the battery RAM is kept.</summary>
        public void reloadRom()
        {
            if (rom == null) throw new InvalidOperationException("No ROM is loaded.");
            var saveRam = rom.SaveRam;
            rom = new ROM(rom.Path, rom.SramPath);
            rom.Load();
            Array.Copy(saveRam, rom.SaveRam, saveRam.Length);
            Reset();
        }

        private void Reset()
        {
            Array.Clear(Ram, 0, Ram.Length);
            FrameCount = 0;
            cpu.crash = false;
            ppu.Clear();
        }

        public void destroy()
        {
            IsDestroyed = true;
            papu.stop();
        }

        private const int StateMagic = 0x5353454E; // "NESS"
        private const int StateVersion = 1;

        public void stateSaveBinary(BinaryWriter writer)
        {
            writer.Write(StateMagic);
            writer.Write(StateVersion);
            writer.Write(FrameCount);
            writer.Write(Ram);
            writer.Write(rom.SaveRam);
        }

        /// <summary>Restores a state written by stateSaveBinary; a state it cannot read changes nothing.</summary>
        public void stateLoadBinary(BinaryReader reader)
        {
            if (reader.ReadInt32() != StateMagic || reader.ReadInt32() != StateVersion)
                throw new InvalidDataException("Not a save state of this emulator.");
            long frameCount = reader.ReadInt64();
            byte[] ram = reader.ReadBytes(WorkRamSize);
            byte[] saveRam = reader.ReadBytes(ROM.SaveRamSize);
            if (ram.Length != WorkRamSize || saveRam.Length != ROM.SaveRamSize)
                throw new EndOfStreamException("The save state is cut short.");

            FrameCount = frameCount;
            Array.Copy(ram, Ram, WorkRamSize);
            Array.Copy(saveRam, rom.SaveRam, ROM.SaveRamSize);
            ppu.renderFrame();
        }

        /// <summary>Reads the eight pad buttons through kbJoy1.</summary>
        internal byte ReadPad() { return kbJoy1.PadState; }
    }

    public partial class CPU
    {
        private readonly NES _nes;

        public CPU(NES nes) { _nes = nes; }

        /// <summary>While set (the pause menu is open), emulate() leaves the game as it is.</summary>
        public bool IsSleeping;
        /// <summary>When set, emulate() advances the frame without drawing it.</summary>
        public bool FrameSkip;
        /// <summary>Set when the game can no longer run; the stand-in's games never crash.</summary>
        public bool crash;
        public bool isDebugging;

        /// <summary>Runs one frame: reads the pad, moves the scroll by the arrows, counts the frame, draws it unless FrameSkip.</summary>
        public void emulate()
        {
            if (IsSleeping || _nes.IsDestroyed || _nes.rom == null) return;

            byte pad = _nes.ReadPad();
            var ram = _nes.Ram;
            if (pad != ram[NES.RamPad]) HostOutput.WriteLine("[core] pad: " + PadNames(pad));
            ram[NES.RamPad] = pad;
            int dx = ((pad >> NES.PadRight) & 1) - ((pad >> NES.PadLeft) & 1);
            int dy = ((pad >> NES.PadDown) & 1) - ((pad >> NES.PadUp) & 1);
            ram[NES.RamScrollX] = (byte)(ram[NES.RamScrollX] + dx);
            ram[NES.RamScrollY] = (byte)((ram[NES.RamScrollY] + dy + PPU.Height) % PPU.Height);

            _nes.FrameCount++;
            _nes.rom.CountPlayedFrame();

            if (!FrameSkip) _nes.ppu.renderFrame();
        }

        private static string PadNames(byte pad)
        {
            var names = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 8; i++)
                if ((pad & (1 << i)) != 0) names.Add(((PadButton)i).ToString());
            return names.Count == 0 ? "none" : string.Join(", ", names);
        }
    }

    public partial class PPU
    {
        public const int Width = 256, Height = 240;

        private readonly NES _nes;

        /// <summary>The two pictures, RGB565 (red in the top 5 bits), 256 x 240, row by row.</summary>
        public ushort[] buffer1 = new ushort[Width * Height];
        public ushort[] buffer2 = new ushort[Width * Height];
        /// <summary>True when buffer1 holds the last finished picture, false for buffer2.</summary>
        public bool CurrentBuffer;
        /// <summary>Set when a new picture is finished; the page clears it after copying.</summary>
        public bool IsTextureDirty;

        public PPU(NES nes) { _nes = nes; }

        internal void Clear()
        {
            Array.Clear(buffer1, 0, buffer1.Length);
            Array.Clear(buffer2, 0, buffer2.Length);
            CurrentBuffer = true;
            IsTextureDirty = true;
        }

        /// <summary>
        /// Draws the picture into the buffer not on show, then shows it: 32 x 30 tiles of 8 x 8 from
        /// the ROM's tile data (CHR, or PRG when the game has no CHR), scrolled by the work RAM's
        /// scroll; colour 0 is the background, tinted red/green/blue/white by A/B/Select/Start,
        /// colours 1-3 are greys.
        /// </summary>
        public void renderFrame()
        {
            byte[] tiles = _nes.rom.TileData;
            int tileCount = tiles.Length / 16;
            byte pad = _nes.Ram[NES.RamPad];
            int scrollX = _nes.Ram[NES.RamScrollX];
            int scrollY = _nes.Ram[NES.RamScrollY];

            int r = 0, g = 0, b = 0;
            if ((pad & (1 << NES.PadA)) != 0) r = 160;
            if ((pad & (1 << NES.PadB)) != 0) g = 160;
            if ((pad & (1 << NES.PadSelect)) != 0) b = 160;
            if ((pad & (1 << NES.PadStart)) != 0) { r += 60; g += 60; b += 60; }
            ushort[] colours = { Rgb565(r, g, b), Rgb565(85, 85, 85), Rgb565(170, 170, 170), Rgb565(255, 255, 255) };

            ushort[] target = CurrentBuffer ? buffer2 : buffer1;
            for (int y = 0; y < Height; y++)
            {
                int sy = (y + scrollY) % Height;
                for (int x = 0; x < Width; x++)
                {
                    int sx = (x + scrollX) & 0xFF;
                    int value = 0;
                    if (tileCount > 0)
                    {
                        int tile = ((sy >> 3) * 32 + (sx >> 3)) % tileCount;
                        int row = tile * 16 + (sy & 7);
                        int bit = 7 - (sx & 7);
                        value = ((tiles[row] >> bit) & 1) | (((tiles[row + 8] >> bit) & 1) << 1);
                    }
                    target[y * Width + x] = colours[value];
                }
            }
            CurrentBuffer = !CurrentBuffer;
            IsTextureDirty = true;
        }

        private static ushort Rgb565(int r, int g, int b)
        {
            return (ushort)(((r >> 3) << 11) | ((g >> 2) << 5) | (b >> 3));
        }
    }

    /// <summary>The sound unit: keeps its frame rate and whether it plays; no sound is made here.</summary>
    public partial class PAPU
    {
        public int FrameRate { get; private set; }
        public bool IsPlaying { get; private set; }

        public PAPU() { FrameRate = 60; }

        internal void init()
        {
            IsPlaying = vNESLight.Misc.Globals.enableSound;
        }

        /// <summary>Sets the frame rate (50 or 60 per second) the sound is made for.</summary>
        public void updateSampleRate(int rate)
        {
            if (rate <= 0) throw new ArgumentOutOfRangeException("rate");
            FrameRate = rate;
        }

        public void start()
        {
            IsPlaying = true;
            HostOutput.WriteLine("[core] sound on at " + FrameRate + " Hz");
        }

        public void stop()
        {
            if (IsPlaying) HostOutput.WriteLine("[core] sound off");
            IsPlaying = false;
        }
    }

    public partial class ROM
    {
        public const int HeaderSize = 16, PrgBankSize = 16384, ChrBankSize = 8192, TrainerSize = 512, SaveRamSize = 8192;

        public string Path { get; private set; }
        public string SramPath { get; private set; }
        public bool HasBattery { get; private set; }
        public byte[] PrgRom { get; private set; }
        public byte[] ChrRom { get; private set; }
        /// <summary>The tiles drawn: CHR ROM, or PRG ROM for a game without CHR.</summary>
        public byte[] TileData { get { return ChrRom.Length > 0 ? ChrRom : PrgRom; } }
        /// <summary>The cartridge's battery RAM (8 KiB); its first four bytes count the frames played.</summary>
        public byte[] SaveRam { get; private set; }

        /// <summary>Frames played in all sessions, as kept in the battery RAM.</summary>
        public uint PlayedFrames { get { return BitConverter.ToUInt32(SaveRam, 0); } }

        internal void CountPlayedFrame()
        {
            BitConverter.TryWriteBytes(new Span<byte>(SaveRam, 0, 4), PlayedFrames + 1);
        }

        public ROM(string path, string sramPath)
        {
            Path = path;
            SramPath = sramPath;
            SaveRam = new byte[SaveRamSize];
        }

        /// <summary>Reads the ROM file; a file that is not a valid iNES ROM is refused (and stays empty).</summary>
        internal void Load()
        {
            byte[] data;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(Path)) throw new FileNotFoundException("The ROM file is missing.", Path);
                using (var stream = store.OpenFile(Path, FileMode.Open, FileAccess.Read))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    data = memory.ToArray();
                }
            }

            if (data.Length < HeaderSize || data[0] != 'N' || data[1] != 'E' || data[2] != 'S' || data[3] != 0x1A)
                throw new InvalidDataException("Not an iNES file: " + Path);
            int offset = HeaderSize + ((data[6] & 0x04) != 0 ? TrainerSize : 0);
            int prgSize = data[4] * PrgBankSize, chrSize = data[5] * ChrBankSize;
            if (prgSize == 0 || data.Length < offset + prgSize + chrSize)
                throw new InvalidDataException("The iNES header does not match the file: " + Path);
            PrgRom = new byte[prgSize];
            Array.Copy(data, offset, PrgRom, 0, prgSize);
            ChrRom = new byte[chrSize];
            Array.Copy(data, offset + prgSize, ChrRom, 0, chrSize);
            HasBattery = (data[6] & 0x02) != 0;

            LoadSaveRam();
        }

        private void LoadSaveRam()
        {
            if (!HasBattery || string.IsNullOrEmpty(SramPath)) return;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(SramPath)) return;
                using (var stream = store.OpenFile(SramPath, FileMode.Open, FileAccess.Read))
                {
                    int read = 0, n;
                    while (read < SaveRamSize && (n = stream.Read(SaveRam, read, SaveRamSize - read)) > 0) read += n;
                }
            }
        }

        /// <summary>Writes the battery RAM to the SRAM path (games with a battery only; a refused ROM has none).</summary>
        public void closeRom()
        {
            if (!HasBattery || string.IsNullOrEmpty(SramPath)) return;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string folder = System.IO.Path.GetDirectoryName(SramPath);
                if (!string.IsNullOrEmpty(folder) && !store.DirectoryExists(folder)) store.CreateDirectory(folder);
                using (var stream = store.OpenFile(SramPath, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(SaveRam, 0, SaveRamSize);
                }
            }
        }
    }
}
