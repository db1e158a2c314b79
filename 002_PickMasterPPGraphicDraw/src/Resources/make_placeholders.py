# Writes the blank 16x16 PNG placeholders for the menu icons whose art is missing.
import struct, zlib, os

NAMES = """Ctrl_Add_Object_16 Ctrl_Align_Bottoms_16 Ctrl_Align_Centers_16 Ctrl_Align_Lefts_16
Ctrl_Align_Middles_16 Ctrl_Align_Rights_16 Ctrl_Align_Tops_16 Ctrl_Delete_Object_16
Ctrl_Distribute_Horizontal_16 Ctrl_Distribute_Vertical_16 Ctrl_Flip_Center_16 Ctrl_Flip_Rotate_16
Ctrl_Layout_Flip_Horizontal_16 Ctrl_Layout_Flip_Vertical_16 Ctrl_Shape_Rotate_16""".split()

def chunk(kind, data):
    return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))

# 16x16, 8-bit RGBA, fully transparent.
png = (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 16, 16, 8, 6, 0, 0, 0))
       + chunk(b"IDAT", zlib.compress(b"".join(b"\0" + b"\0" * 64 for _ in range(16))))
       + chunk(b"IEND", b""))
here = os.path.dirname(os.path.abspath(__file__))
for name in NAMES:
    with open(os.path.join(here, name + ".png"), "wb") as f:
        f.write(png)
