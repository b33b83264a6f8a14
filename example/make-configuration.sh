#!/usr/bin/env bash
# Writes an example configuration folder for the stand-in GDS (stubs/GdsServer): a root certificate of its own
# (root.cer, for the engine's RootCertificatePath), the node packages built by `dotnet build LogicEngine.sln`,
# each signed by a developer certificate under that root, and one graph: a Torredex drives a DoorcomStateNode,
# whose idle state triggers a NotificationNode. Needs openssl, zip and xmlsec1.
# Usage: example/make-configuration.sh <folder>
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$1"
out=$(cd "$1" && pwd)
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Example Logic Root" \
    -addext basicConstraints=critical,CA:TRUE -keyout "$work/root.key" -out "$out/root.cer" 2>/dev/null

# package <uri> <developer id> <manifest nodes> <dll>...: zip of Manifest.json, the dlls and Signed.xml, the
# logic note naming each file with its SHA-256 digest, signed by a certificate whose 2.5.4.41 is the developer id.
package() {
    local uri=$1 developer=$2 nodes=$3 dir="$work/$1"
    shift 3
    mkdir -p "$dir" "$out/$uri/logicnodecollection"
    cp "$@" "$dir/"
    echo "{\"Version\":\"1.0.0\",\"Assembly\":\"$(basename "$1")\",\"License\":\"None\",\"Nodes\":[$nodes]}" > "$dir/Manifest.json"
    openssl req -newkey rsa:2048 -nodes -subj "/CN=$developer Developer/name=$developer" \
        -keyout "$dir/developer.key" -out "$dir/developer.csr" 2>/dev/null
    openssl x509 -req -in "$dir/developer.csr" -CA "$out/root.cer" -CAkey "$work/root.key" -CAserial "$work/root.srl" -CAcreateserial \
        -days 3650 -out "$dir/developer.cer" 2>/dev/null
    local files
    files=$(cd "$dir" && ls Manifest.json *.dll)
    {
        echo '<LogicNote>'
        for file in $files; do
            echo "<File Name=\"$file\" Digest=\"$(openssl dgst -sha256 -binary "$dir/$file" | base64)\"/>"
        done
        echo '<Signature xmlns="http://www.w3.org/2000/09/xmldsig#"><SignedInfo>'
        echo '<CanonicalizationMethod Algorithm="http://www.w3.org/TR/2001/REC-xml-c14n-20010315"/>'
        echo '<SignatureMethod Algorithm="http://www.w3.org/2001/04/xmldsig-more#rsa-sha256"/>'
        echo '<Reference URI=""><Transforms><Transform Algorithm="http://www.w3.org/2000/09/xmldsig#enveloped-signature"/></Transforms>'
        echo '<DigestMethod Algorithm="http://www.w3.org/2001/04/xmlenc#sha256"/><DigestValue/></Reference></SignedInfo>'
        echo '<SignatureValue/><KeyInfo><X509Data/></KeyInfo></Signature>'
        echo '</LogicNote>'
    } > "$dir/note.xml"
    xmlsec1 --sign --privkey-pem "$dir/developer.key,$dir/developer.cer" --output "$dir/Signed.xml" "$dir/note.xml"
    rm -f "$out/$uri/logicnodecollection/package.zip"
    (cd "$dir" && zip -q "$out/$uri/logicnodecollection/package.zip" $files Signed.xml)
}

helpers=$top/src/LogicModule.Nodes.Helpers/bin/Debug/net48/LogicModule.Nodes.Helpers.dll
package packages/g1 Selsatia '{"Type":"Selsatia.Logic.G1Nodes.DoorcomStateNode"},{"Type":"Selsatia.Logic.G1Nodes.NotificationNode"}' \
    "$top/src/LogicModule.Nodes/bin/Debug/net48/LogicModule.Nodes.dll" "$helpers"
package packages/torredex LogicModule '{"Type":"LogicModule.Nodes.Torredex"}' \
    "$top/src/LogicModule.Nodes.Torredex/bin/Debug/net48/LogicModule.Nodes.Torredex.dll" "$helpers"

mkdir -p "$out/graphs" "$out/roots" "$out/logic/1/devicetiles"
echo '<conf:Tile><conf:TableOfContents>home</conf:TableOfContents><conf:LogicalName>home</conf:LogicalName><conf:Name>home</conf:Name></conf:Tile>' > "$out/logic/1/devicetiles/home.xml"
cat > "$out/roots/\$home.bin" <<'EOF'
{"Version":"1.0.0",
 "AssemblyZips":[{"Uri":"packages/g1","Id":"Selsatia.G1Nodes-1.0.0","AppDomains":[0]},
                 {"Uri":"packages/torredex","Id":"LogicModule.Torredex-1.0.0","AppDomains":[0]}],
 "Graphs":[{"Uri":"graphs/home","Hash":"1","IsActive":true,"AppDomainId":0}]}
EOF
cat > "$out/graphs/home.bin" <<'EOF'
[{"PageName":"Home","PageId":"p1",
  "Nodes":[{"Type":"LogicModule.Nodes.Torredex","Version":"1.0.0","FileId":"LogicModule.Torredex-1.0.0","Id":"blind","Config":{}},
           {"Type":"Selsatia.Logic.G1Nodes.DoorcomStateNode","Version":"1.0.0","FileId":"Selsatia.G1Nodes-1.0.0","Id":"door","Config":{}},
           {"Type":"Selsatia.Logic.G1Nodes.NotificationNode","Version":"1.0.0","FileId":"Selsatia.G1Nodes-1.0.0","Id":"note","Config":{"Title":"Door","Body":"Idle"}}],
  "Connections":[{"SrcNode":0,"SrcPort":"PositionRM","TgtNode":1,"TgtPort":"DisplayMain"},
                 {"SrcNode":1,"SrcPort":"StateIdle","TgtNode":2,"TgtPort":"Trigger"}]}]
EOF
echo "Configuration written to $out; point the engine's RootCertificatePath at $out/root.cer"
