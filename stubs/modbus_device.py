# Stand-in for the motor controller on the RS-485 line: a Modbus RTU/ASCII slave on a pty.
import argparse, os, select, signal, struct, sys, time, tty

p = argparse.ArgumentParser(description='Modbus slave on a pty linked to --port')
p.add_argument('--port', default='/dev/ttyUSB0')
p.add_argument('--address', type=lambda s: int(s, 0), default=1)
p.add_argument('--ascii', action='store_true', help='Modbus ASCII instead of RTU')
for k in ('co', 'di', 'ir', 'hr'):
    p.add_argument('--' + k, action='append', default=[], metavar='START=V1,V2,...')
p.add_argument('--absent', action='append', default=[], metavar='hr:A[-B]',
               help='addresses answered with exception 02')
a = p.parse_args()

mem = {k: [0] * 65536 for k in ('co', 'di', 'ir', 'hr')}
absent = {k: set() for k in mem}
for k in mem:
    for spec in getattr(a, k):
        s, v = spec.split('=')
        vals = [int(x, 0) for x in v.split(',')]
        mem[k][int(s, 0):int(s, 0) + len(vals)] = vals
for spec in a.absent:
    k, r = spec.split(':')
    lo, _, hi = r.partition('-')
    absent[k].update(range(int(lo, 0), int(hi or lo, 0) + 1))

# function: (store, max quantity, is write)
FN = {1: ('co', 2000, 0), 2: ('di', 2000, 0), 3: ('hr', 125, 0), 4: ('ir', 125, 0),
      5: ('co', 1, 1), 6: ('hr', 1, 1), 15: ('co', 1968, 1), 16: ('hr', 123, 1)}

def log(s):
    print(s, flush=True)

def crc(b):
    c = 0xFFFF
    for x in b:
        c ^= x
        for _ in range(8):
            c = c >> 1 ^ 0xA001 if c & 1 else c >> 1
    return struct.pack('<H', c)

def lrc(b):
    return -sum(b) & 0xFF

def handle(fc, d):
    """Request PDU data -> reply PDU; logs the request and the reply."""
    if fc not in FN:
        log('rx fc=%d' % fc)
        return err(fc, 1)
    k, most, wr = FN[fc]
    ad, q = struct.unpack('>HH', d[:4]) if len(d) >= 4 else (0, 0)
    vals, ok = [], len(d) >= 4
    if fc in (5, 6):
        vals, q = [q if fc == 6 else q >> 8 & 1], 1
        ok = ok and (fc == 6 or d[2:4] in (b'\xff\0', b'\0\0'))
    elif fc == 15 and len(d) == 5 + (q + 7) // 8 == 5 + d[4]:
        vals = [d[5 + i // 8] >> i % 8 & 1 for i in range(q)]
    elif fc == 16 and len(d) == 5 + 2 * q == 5 + d[4]:
        vals = list(struct.unpack('>%dH' % q, d[5:]))
    desc = 'addr=0x%04X ' % ad + ('value=%d' % vals[0] if fc in (5, 6) else 'qty=%d' % q +
                                   (' values=' + ','.join(map(str, vals)) if wr else ''))
    log('rx fc=%d %s' % (fc, desc))
    if not (ok and 1 <= q <= most and (len(vals) == q or not wr)):
        return err(fc, 3)
    if ad + q > 65536 or absent[k].intersection(range(ad, ad + q)):
        return err(fc, 2)
    if wr:
        mem[k][ad:ad + q] = vals
        log('tx fc=%d %s' % (fc, desc))
        return bytes([fc]) + d[:4]
    v = mem[k][ad:ad + q]
    log('tx fc=%d values=%s' % (fc, ','.join(map(str, v))))
    if fc < 3:
        b = bytes(sum(x << i for i, x in enumerate(v[j:j + 8])) for j in range(0, q, 8))
    else:
        b = struct.pack('>%dH' % q, *v)
    return bytes([fc, len(b)]) + b

def err(fc, code):
    log('tx fc=0x%02X exception=%02d' % (fc | 0x80, code))
    return bytes([fc | 0x80, code])

def frame(f):
    """A whole received frame (address .. CRC, or the bytes between ':' and CR LF)."""
    if a.ascii:
        try:
            f = bytes.fromhex(f.decode())
        except ValueError:
            return log('ignored: bad ascii frame')
        if len(f) < 3 or lrc(f):
            return log('ignored: bad lrc')
        f = f[:-1]
    else:
        if len(f) < 4 or crc(f[:-2]) != f[-2:]:
            return log('ignored: bad crc')
        f = f[:-2]
    if f[0] != a.address:
        return log('ignored: address %d' % f[0])
    r = bytes([a.address]) + handle(f[1], f[2:])
    if a.ascii:
        r = b':' + (r + bytes([lrc(r)])).hex().upper().encode() + b'\r\n'
    else:
        r += crc(r)
    os.write(m, r)

def need(b):
    """Length of the RTU request at the start of b (unknown function: wait for silence)."""
    if len(b) > 1 and 1 <= b[1] <= 6:
        return 8
    if len(b) > 6 and b[1] in (15, 16):
        return 9 + b[6]
    return 1 << 16

m, s = os.openpty()
tty.setraw(s)
if os.path.islink(a.port):
    os.unlink(a.port)
os.symlink(os.ttyname(s), a.port)
for sig in (signal.SIGTERM, signal.SIGINT):
    signal.signal(sig, lambda *_: sys.exit(0))
log('listening on %s (%s) address %d %s' % (a.port, os.ttyname(s), a.address,
                                              'ascii' if a.ascii else 'rtu'))
buf = b''
try:
    while True:
        # RTU: a frame ends at its length or at a silence; ASCII: at LF
        if not select.select([m], [], [], 0.02 if buf and not a.ascii else None)[0]:
            frame(buf)
            buf = b''
            continue
        try:
            buf += os.read(m, 4096)
        except OSError:  # EIO: no slave side open just now
            time.sleep(0.1)
            continue
        if a.ascii:
            while b'\n' in buf:
                f, buf = buf.split(b'\n', 1)
                if b':' in f:
                    frame(f[f.rindex(b':') + 1:].rstrip(b'\r'))
        while not a.ascii and len(buf) >= need(buf):
            frame(buf[:need(buf)])
            buf = buf[need(buf):]
finally:
    os.unlink(a.port)
