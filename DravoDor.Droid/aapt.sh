#!/bin/sh
# Resource ids, made as the Xamarin.Android build makes them: aapt compiles Resources/ (copied with lower-case
# file names, the only ones aapt takes) and its R.java becomes the partial class Resource, each name cased as
# its file is. Usage: sh aapt.sh OUTDIR (writes OUTDIR/Resource.aapt.cs).
set -e
out=$1
rm -rf "$out" && mkdir -p "$out"
cased=
for f in Resources/*/*; do
  n=$(basename "$f") && d=$out/res/$(basename "$(dirname "$f")")
  mkdir -p "$d" && cp "$f" "$d/$(echo "$n" | tr A-Z a-z)"
  cased="$cased -e s/\\b$(echo "${n%.*}" | tr A-Z a-z)=/${n%.*}=/"
done
aapt package -f -m -J "$out" -M AndroidManifest.xml -S "$out/res" -I /usr/share/android-framework-res/framework-res.apk
sed -E $cased -e '1,/^package /d' -e 's/^public final class R /[assembly: global::Android.Runtime.ResourceDesigner("DravoDor.Droid.Resource", IsApplication = true)]\nnamespace DravoDor.Droid;\npublic partial class Resource /' \
  -e 's/public static final class (.)/public partial class \u\1/' -e 's/public static final int /public const int /' "$out"/*/*/R.java > "$out/Resource.aapt.cs"
