# Stand-in for the SIMBAD astronomical database's script service (sim-script over HTTP), which the program
# asks for a star's coordinates, spectral type and V magnitude (Web.GetRaDec / GetRaDec2) and which cannot
# be reached here. It answers the same query (the script the program sends: a "votable vot1 {RA DEC SP FLUX(V)}"
# definition, "votable open vot1", one identifier a line, "votable close") from a small table of bright stars,
# as a VOTable whose TD cells are RA "h m s", DEC "d m s", spectral type and V magnitude.
# Unknown identifiers get a plain-text error section instead of a VOTable.
# Start: python3 stubs/simbad/simbad.py PORT   (listens on 127.0.0.1; PORT 0 takes a free port)
# and point the setting SimbadUrl at http://127.0.0.1:PORT/simbad/sim-script (the path is not checked).
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

# names (lower case), RA J2000, DEC J2000, spectral type, V magnitude
STARS = [
    (["vega", "alf lyr", "hd 172167"], "18 36 56.336", "+38 47 01.28", "A0Va", "0.03"),
    (["deneb", "alf cyg", "hd 197345"], "20 41 25.915", "+45 16 49.22", "A2Ia", "1.25"),
    (["altair", "alf aql", "hd 187642"], "19 50 46.999", "+08 52 05.96", "A7Vn", "0.76"),
    (["betelgeuse", "alf ori", "hd 39801"], "05 55 10.305", "+07 24 25.43", "M1-M2Ia-Iab", "0.42"),
    (["rigel", "bet ori", "hd 34085"], "05 14 32.272", "-08 12 05.90", "B8Ia", "0.13"),
    (["sirius", "alf cma", "hd 48915"], "06 45 08.917", "-16 42 58.02", "A1V", "-1.46"),
    (["arcturus", "alf boo", "hd 124897"], "14 15 39.672", "+19 10 56.67", "K1.5III", "-0.05"),
    (["capella", "alf aur", "hd 34029"], "05 16 41.359", "+45 59 52.77", "K0III+G1III", "0.08"),
    (["polaris", "alf umi", "hd 8890"], "02 31 49.095", "+89 15 50.79", "F7Ib", "1.98"),
    (["aldebaran", "alf tau", "hd 29139"], "04 35 55.239", "+16 30 33.49", "K5+III", "0.86"),
    (["gam cas", "hd 5394"], "00 56 42.531", "+60 43 00.27", "B0.5IVpe", "2.39"),
    (["p cyg", "hd 193237"], "20 17 47.202", "+38 01 58.55", "B1Ia+", "4.82"),
    (["zet tau", "hd 37202"], "05 37 38.686", "+21 08 33.16", "B1IVe", "3.03"),
]

COMMANDS = ("output", "votable", "format", "set")


def find(name):
    key = " ".join(name.lower().split())
    for names, ra, dec, sp, v in STARS:
        if key in names:
            return ra, dec, sp, v
    return None


def answer(script):
    rows, errors = [], []
    for line in script.replace("\r", "").split("\n"):
        line = line.strip()
        if not line or line.split()[0].lower() in COMMANDS:
            continue
        star = find(line)
        if star is None:
            errors.append("Identifier not found in the database : " + line)
        else:
            rows.append(star)
    if errors:
        return "text/plain", "::error" + ":" * 60 + "\n\n" + "\n".join(errors) + "\n"
    trs = "".join("<TR><TD>%s</TD><TD>%s</TD><TD>%s</TD><TD>%s</TD></TR>\n" % r for r in rows)
    return "text/xml", (
        '<?xml version="1.0" encoding="UTF-8"?>\n'
        '<VOTABLE version="1.2" xmlns="http://www.ivoa.net/xml/VOTable/v1.2">\n'
        '<RESOURCE>\n<TABLE name="vot1">\n'
        '<FIELD name="RA" datatype="char" arraysize="*" unit="h:m:s"/>\n'
        '<FIELD name="DEC" datatype="char" arraysize="*" unit="d:m:s"/>\n'
        '<FIELD name="SP_TYPE" datatype="char" arraysize="*"/>\n'
        '<FIELD name="FLUX_V" datatype="double" unit="mag"/>\n'
        '<DATA><TABLEDATA>\n' + trs + '</TABLEDATA></DATA>\n'
        '</TABLE>\n</RESOURCE>\n</VOTABLE>\n')


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        query = parse_qs(urlsplit(self.path).query, keep_blank_values=True)
        ctype, body = answer(query.get("script", [""])[0])
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", ctype + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
    print("http://127.0.0.1:%d/simbad/sim-script" % server.server_address[1], flush=True)
    server.serve_forever()
