#!/usr/bin/env bash
# Makes the test setups in folder $1: Setup.exe (a tiny managed setup that records that it ran,
# unsigned), SignedSetup.exe (signed by a test root CA that this script trusts on this machine,
# with the common name of the resource X500CommonNameScreen), OtherNameSetup.exe (same CA,
# another common name) and UntrustedSetup.exe (right name, CA not trusted).
set -euo pipefail
out=$(mkdir -p "$1" && cd "$1" && pwd)
here=$(cd "$(dirname "$0")" && pwd)
name=$(sed -n 's|.*name="X500CommonNameScreen".*<value>\(.*\)</value>.*|\1|p' "$here/../src/Properties/Resources.resx")
cd "$out"

cat > Setup.cs <<'CS'
class Setup {
    static void Main() {
        System.IO.File.WriteAllText(typeof(Setup).Assembly.Location + ".ran", "ran");
    }
}
CS
mcs -out:Setup.exe Setup.cs >/dev/null

cat > ca.cnf <<'CNF'
[ca]
default_ca = test_ca
[test_ca]
dir = .
database = index.txt
new_certs_dir = .
serial = serial
default_md = sha256
default_days = 3650
policy = any
copy_extensions = none
[any]
commonName = supplied
[root]
basicConstraints = critical, CA:true
keyUsage = critical, keyCertSign, cRLSign
subjectKeyIdentifier = hash
[signer]
basicConstraints = CA:false
keyUsage = critical, digitalSignature
extendedKeyUsage = codeSigning
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
CNF

# makeca PREFIX CN: a self-signed root CA, its subject new each time
makeca() {
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$2 $(date +%s%N)" \
        -keyout "$1.key" -out "$1.pem" -config ca.cnf -extensions root 2>/dev/null
    echo 01 > serial
}
# sign CA CN OUT: Setup.exe signed by a certificate for CN issued by CA
sign() {
    openssl req -newkey rsa:2048 -nodes -subj "/CN=$2" -keyout "$3.key" -out "$3.csr" 2>/dev/null
    : > index.txt
    openssl ca -batch -config ca.cnf -keyfile "$1.key" -cert "$1.pem" -extensions signer \
        -in "$3.csr" -out "$3.pem" -notext 2>/dev/null
    rm -f "$3.exe"
    osslsigncode sign -certs "$3.pem" -key "$3.key" -in Setup.exe -out "$3.exe" >/dev/null
}

if [ ! -f ca.pem ]; then
    makeca ca "BradaNex Test Root CA"
    cp ca.pem "/usr/local/share/ca-certificates/bradanex-test-ca-$(date +%s%N).crt"
    # also syncs Mono's store, which X509Certificate2.Verify() reads
    update-ca-certificates >/dev/null
fi
sign ca "$name" SignedSetup
sign ca "Another Publisher" OtherNameSetup
[ -f rogue.pem ] || makeca rogue "BradaNex Untrusted CA"
sign rogue "$name" UntrustedSetup
