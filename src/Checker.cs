/*
 * Builds a scan result that pairs a list of tools with the programs recorded under the Windows
 * uninstall registry keys. Build first collects installed programs from four registry locations
 * into one dictionary keyed by a normalized display name. It then loads the tool manifest from a
 * URL and, if that yields nothing, from the JSON string built into the class. FindMatch compares
 * each tool against the collected programs, using Normalize, Tokens and the shared compiled
 * regexes; a match sets the tool's installed flag and local version, and every tool gets its page
 * and download links filled in from the manifest's domain. Errors while reading the registry or
 * loading either manifest are caught inside the class, so a failed step leaves its part of the
 * result empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace NorteZo
{
    /// <summary>
    /// Ermittelt die installierten Programme (Registry-Uninstall-Schlüssel,
    /// read-only -> kein Edit-Flag nötig) und stellt die Werkzeugliste bereit
    /// (Live-Manifest mit eingebauter Fallback-Liste).
    /// </summary>
    internal static class Checker
    {
        /// <summary>
        /// Matches every character that is not a lowercase ASCII letter or digit. Normalize applies
        /// it after lowercasing, so capitals survive only in lowercase form, and all spaces,
        /// punctuation and non-ASCII letters are dropped.
        /// </summary>
        private static readonly Regex NonAlnum = new Regex("[^a-z0-9]", RegexOptions.Compiled);
        /// <summary>
        /// Matches runs of two or more lowercase ASCII letters or digits. Tokens uses it to split a
        /// lowercased name into words, so single characters and anything outside a-z and 0-9 act
        /// only as separators.
        /// </summary>
        private static readonly Regex WordSplit = new Regex("[a-z0-9]{2,}", RegexOptions.Compiled);
        /// <summary>
        /// The start of a dotted version number, so "Python 3.14.7 (64-bit)" has the words of
        /// "Python " before it.
        /// </summary>
        private static readonly Regex VersionStart = new Regex(@"\d+\.\d", RegexOptions.Compiled);

        /// <summary>
        /// Fallback manifest in the JSON shape the manifest parser reads. It holds top-level app,
        /// manifest_version, domain and generated values, plus a tools array whose entries each
        /// hold a display name, a slug, a category, a version string and a page link under
        /// one-letter keys. Build parses it only when no live manifest was obtained. Its page links
        /// follow the same domain + "/software/" + slug + "/" pattern that Build uses to rebuild a
        /// missing or non-absolute page link.
        /// </summary>
        private const string EmbeddedJson =
            "{\"app\":\"Softlist-Checker\",\"manifest_version\":\"1\",\"domain\":\"https://www.softlist.example\",\"generated\":\"2026-08-28\",\"tools\":["
            + "{\"n\":\"7-Zip\",\"s\":\"7zip\",\"c\":\"System & Dateien\",\"v\":\"26.02\",\"d\":\"https://www.softlist.example/software/7zip/\"},"
            + "{\"n\":\"Audacity\",\"s\":\"audacity\",\"c\":\"Musik & Audio\",\"v\":\"3.7.8\",\"d\":\"https://www.softlist.example/software/audacity/\"},"
            + "{\"n\":\"Automatic1111 WebUI\",\"s\":\"stable-diffusion-webui\",\"c\":\"Künstliche Intelligenz\",\"v\":\"1.10.1\",\"d\":\"https://www.softlist.example/software/stable-diffusion-webui/\"},"
            + "{\"n\":\"Bitwarden\",\"s\":\"bitwarden\",\"c\":\"Sicherheit & Datenschutz\",\"v\":\"2026.9.0\",\"d\":\"https://www.softlist.example/software/bitwarden/\"},"
            + "{\"n\":\"BleachBit\",\"s\":\"bleachbit\",\"c\":\"System & Dateien\",\"v\":\"6.0.3\",\"d\":\"https://www.softlist.example/software/bleachbit/\"},"
            + "{\"n\":\"Blender\",\"s\":\"blender\",\"c\":\"Grafik & Design\",\"v\":\"5.2.1\",\"d\":\"https://www.softlist.example/software/blender/\"},"
            + "{\"n\":\"Brave Browser\",\"s\":\"brave\",\"c\":\"Browser\",\"v\":\"1.94.117\",\"d\":\"https://www.softlist.example/software/brave/\"},"
            + "{\"n\":\"Calibre\",\"s\":\"calibre\",\"c\":\"Text & Notizen\",\"v\":\"9.13.0\",\"d\":\"https://www.softlist.example/software/calibre/\"},"
            + "{\"n\":\"ChrisPC DNS Switch\",\"s\":\"chrispc\",\"c\":\"Netzwerk & Fernwartung\",\"v\":\"4.75\",\"d\":\"https://www.softlist.example/software/chrispc/\"},"
            + "{\"n\":\"Chromium Browser\",\"s\":\"chromium\",\"c\":\"Browser\",\"v\":\"136.0.7103.4\",\"d\":\"https://www.softlist.example/software/chromium/\"},"
            + "{\"n\":\"ComfyUI\",\"s\":\"comfyui\",\"c\":\"Künstliche Intelligenz\",\"v\":\"0.34.0\",\"d\":\"https://www.softlist.example/software/comfyui/\"},"
            + "{\"n\":\"CopyQ\",\"s\":\"copyq\",\"c\":\"Produktivität\",\"v\":\"9.0.0\",\"d\":\"https://www.softlist.example/software/copyq/\"},"
            + "{\"n\":\"Cryptomator\",\"s\":\"cryptomator\",\"c\":\"Sicherheit & Datenschutz\",\"v\":\"1.19.3\",\"d\":\"https://www.softlist.example/software/cryptomator/\"},"
            + "{\"n\":\"DB Browser for SQLite\",\"s\":\"sqlitebrowser\",\"c\":\"Entwicklung & Server\",\"v\":\"3.13.1\",\"d\":\"https://www.softlist.example/software/sqlitebrowser/\"},"
            + "{\"n\":\"DBeaver Community\",\"s\":\"dbeaver\",\"c\":\"Entwicklung & Server\",\"v\":\"26.1.5\",\"d\":\"https://www.softlist.example/software/dbeaver/\"},"
            + "{\"n\":\"Ditto\",\"s\":\"ditto\",\"c\":\"Produktivität\",\"v\":\"3.24.246.0\",\"d\":\"https://www.softlist.example/software/ditto/\"},"
            + "{\"n\":\"Double Commander\",\"s\":\"double-commander\",\"c\":\"Datei-Transfer & Download\",\"v\":\"1.2.8\",\"d\":\"https://www.softlist.example/software/double-commander/\"},"
            + "{\"n\":\"Duplicati\",\"s\":\"duplicati\",\"c\":\"Datei-Transfer & Download\",\"v\":\"2.3.0.4\",\"d\":\"https://www.softlist.example/software/duplicati/\"},"
            + "{\"n\":\"Element Desktop\",\"s\":\"element\",\"c\":\"E-Mail & Kommunikation\",\"v\":\"1.12.13\",\"d\":\"https://www.softlist.example/software/element/\"},"
            + "{\"n\":\"Everything\",\"s\":\"everything\",\"c\":\"Produktivität\",\"v\":\"1.5.0.1422b\",\"d\":\"https://www.softlist.example/software/everything/\"},"
            + "{\"n\":\"FileZilla Client\",\"s\":\"filezilla\",\"c\":\"Datei-Transfer & Download\",\"v\":\"3.69.0\",\"d\":\"https://www.softlist.example/software/filezilla/\"},"
            + "{\"n\":\"Flameshot\",\"s\":\"flameshot\",\"c\":\"Bildschirmfoto & Aufnahme\",\"v\":\"14.0.0\",\"d\":\"https://www.softlist.example/software/flameshot/\"},"
            + "{\"n\":\"Flow Launcher\",\"s\":\"flow-launcher\",\"c\":\"Produktivität\",\"v\":\"2.1.3\",\"d\":\"https://www.softlist.example/software/flow-launcher/\"},"
            + "{\"n\":\"Free Download Manager\",\"s\":\"fdm\",\"c\":\"Datei-Transfer & Download\",\"v\":\"6.24\",\"d\":\"https://www.softlist.example/software/fdm/\"},"
            + "{\"n\":\"FreeCAD\",\"s\":\"freecad\",\"c\":\"Grafik & Design\",\"v\":\"1.1.3\",\"d\":\"https://www.softlist.example/software/freecad/\"},"
            + "{\"n\":\"FreeFileSync\",\"s\":\"freefilesync\",\"c\":\"Datei-Transfer & Download\",\"v\":\"14.2\",\"d\":\"https://www.softlist.example/software/freefilesync/\"},"
            + "{\"n\":\"FreeTube\",\"s\":\"freetube\",\"c\":\"Medien & Video\",\"v\":\"0.25.2\",\"d\":\"https://www.softlist.example/software/freetube/\"},"
            + "{\"n\":\"GDevelop\",\"s\":\"gdevelop\",\"c\":\"Entwicklung & Server\",\"v\":\"5.6.280\",\"d\":\"https://www.softlist.example/software/gdevelop/\"},"
            + "{\"n\":\"GIMP\",\"s\":\"gimp\",\"c\":\"Grafik & Design\",\"v\":\"3.2\",\"d\":\"https://www.softlist.example/software/gimp/\"},"
            + "{\"n\":\"GPT4All\",\"s\":\"gpt4all\",\"c\":\"Künstliche Intelligenz\",\"v\":\"3.10.0\",\"d\":\"https://www.softlist.example/software/gpt4all/\"},"
            + "{\"n\":\"Geany\",\"s\":\"geany\",\"c\":\"Text & Notizen\",\"v\":\"2.0.0\",\"d\":\"https://www.softlist.example/software/geany/\"},"
            + "{\"n\":\"Git für Windows\",\"s\":\"git\",\"c\":\"Entwicklung & Server\",\"v\":\"2.55.0.windows.5\",\"d\":\"https://www.softlist.example/software/git/\"},"
            + "{\"n\":\"GitHub Desktop\",\"s\":\"github-desktop\",\"c\":\"Entwicklung & Server\",\"v\":\"3.6.4\",\"d\":\"https://www.softlist.example/software/github-desktop/\"},"
            + "{\"n\":\"GnuCash\",\"s\":\"gnucash\",\"c\":\"Büro & Office\",\"v\":\"5.10\",\"d\":\"https://www.softlist.example/software/gnucash/\"},"
            + "{\"n\":\"Godot Engine\",\"s\":\"godot\",\"c\":\"Entwicklung & Server\",\"v\":\"4.7.2\",\"d\":\"https://www.softlist.example/software/godot/\"},"
            + "{\"n\":\"Greenshot\",\"s\":\"greenshot\",\"c\":\"Bildschirmfoto & Aufnahme\",\"v\":\"1.3.315\",\"d\":\"https://www.softlist.example/software/greenshot/\"},"
            + "{\"n\":\"HandBrake\",\"s\":\"handbrake\",\"c\":\"Medien & Video\",\"v\":\"1.11.2\",\"d\":\"https://www.softlist.example/software/handbrake/\"},"
            + "{\"n\":\"Inkscape\",\"s\":\"inkscape\",\"c\":\"Grafik & Design\",\"v\":\"1.4.4\",\"d\":\"https://www.softlist.example/software/inkscape/\"},"
            + "{\"n\":\"Jan\",\"s\":\"jan\",\"c\":\"Künstliche Intelligenz\",\"v\":\"0.8.4\",\"d\":\"https://www.softlist.example/software/jan/\"},"
            + "{\"n\":\"Joplin\",\"s\":\"joplin\",\"c\":\"Text & Notizen\",\"v\":\"3.6.16\",\"d\":\"https://www.softlist.example/software/joplin/\"},"
            + "{\"n\":\"Kate Editor\",\"s\":\"kate\",\"c\":\"Text & Notizen\",\"v\":\"24.12.3\",\"d\":\"https://www.softlist.example/software/kate/\"},"
            + "{\"n\":\"Kdenlive\",\"s\":\"kdenlive\",\"c\":\"Medien & Video\",\"v\":\"26.04.3\",\"d\":\"https://www.softlist.example/software/kdenlive/\"},"
            + "{\"n\":\"KeePass\",\"s\":\"keepass\",\"c\":\"Sicherheit & Datenschutz\",\"v\":\"2.61.1\",\"d\":\"https://www.softlist.example/software/keepass/\"},"
            + "{\"n\":\"KeePassXC\",\"s\":\"keepassxc\",\"c\":\"Sicherheit & Datenschutz\",\"v\":\"2.7.12\",\"d\":\"https://www.softlist.example/software/keepassxc/\"},"
            + "{\"n\":\"Krita\",\"s\":\"krita\",\"c\":\"Grafik & Design\",\"v\":\"5.2.9\",\"d\":\"https://www.softlist.example/software/krita/\"},"
            + "{\"n\":\"LMMS\",\"s\":\"lmms\",\"c\":\"Musik & Audio\",\"v\":\"1.2.2\",\"d\":\"https://www.softlist.example/software/lmms/\"},"
            + "{\"n\":\"LibreCAD\",\"s\":\"librecad\",\"c\":\"Grafik & Design\",\"v\":\"2.2.1\",\"d\":\"https://www.softlist.example/software/librecad/\"},"
            + "{\"n\":\"LibreOffice\",\"s\":\"libreoffice\",\"c\":\"Büro & Office\",\"v\":\"26.8.0\",\"d\":\"https://www.softlist.example/software/libreoffice/\"},"
            + "{\"n\":\"Listary\",\"s\":\"listary\",\"c\":\"Produktivität\",\"v\":\"6.3.5.94\",\"d\":\"https://www.softlist.example/software/listary/\"},"
            + "{\"n\":\"Logseq\",\"s\":\"logseq\",\"c\":\"Text & Notizen\",\"v\":\"0.10.15\",\"d\":\"https://www.softlist.example/software/logseq/\"},"
            + "{\"n\":\"LosslessCut\",\"s\":\"lossless-cut\",\"c\":\"Medien & Video\",\"v\":\"3.69.0\",\"d\":\"https://www.softlist.example/software/lossless-cut/\"},"
            + "{\"n\":\"MariaDB\",\"s\":\"mariadb\",\"c\":\"Entwicklung & Server\",\"v\":\"12.3.3\",\"d\":\"https://www.softlist.example/software/mariadb/\"},"
            + "{\"n\":\"Media Player Classic – Home Cinema\",\"s\":\"mpc-hc\",\"c\":\"Medien & Video\",\"v\":\"2.8.1\",\"d\":\"https://www.softlist.example/software/mpc-hc/\"},"
            + "{\"n\":\"Microsoft PowerToys\",\"s\":\"powertoys\",\"c\":\"Produktivität\",\"v\":\"0.101.2362.0\",\"d\":\"https://www.softlist.example/software/powertoys/\"},"
            + "{\"n\":\"Min Browser\",\"s\":\"min-browser\",\"c\":\"Browser\",\"v\":\"1.35.6\",\"d\":\"https://www.softlist.example/software/min-browser/\"},"
            + "{\"n\":\"Mozilla Firefox\",\"s\":\"firefox\",\"c\":\"Browser\",\"v\":\"154.0.1\",\"d\":\"https://www.softlist.example/software/firefox/\"},"
            + "{\"n\":\"Mozilla Thunderbird\",\"s\":\"thunderbird\",\"c\":\"E-Mail & Kommunikation\",\"v\":\"154.0\",\"d\":\"https://www.softlist.example/software/thunderbird/\"},"
            + "{\"n\":\"MuseScore Studio\",\"s\":\"musescore\",\"c\":\"Musik & Audio\",\"v\":\"4.7.4\",\"d\":\"https://www.softlist.example/software/musescore/\"},"
            + "{\"n\":\"MusicBrainz Picard\",\"s\":\"picard\",\"c\":\"Musik & Audio\",\"v\":\"2.13.3\",\"d\":\"https://www.softlist.example/software/picard/\"},"
            + "{\"n\":\"Nmap\",\"s\":\"nmap\",\"c\":\"Netzwerk & Fernwartung\",\"v\":\"7.95\",\"d\":\"https://www.softlist.example/software/nmap/\"},"
            + "{\"n\":\"Node.js für Windows\",\"s\":\"nodejs\",\"c\":\"Entwicklung & Server\",\"v\":\"24.20.0\",\"d\":\"https://www.softlist.example/software/nodejs/\"},"
            + "{\"n\":\"Notepad++\",\"s\":\"notepadplusplus\",\"c\":\"Text & Notizen\",\"v\":\"8.9.8\",\"d\":\"https://www.softlist.example/software/notepadplusplus/\"},"
            + "{\"n\":\"OBS Studio\",\"s\":\"obs-studio\",\"c\":\"Medien & Video\",\"v\":\"32.2.2\",\"d\":\"https://www.softlist.example/software/obs-studio/\"},"
            + "{\"n\":\"Ollama\",\"s\":\"ollama\",\"c\":\"Künstliche Intelligenz\",\"v\":\"0.33.1\",\"d\":\"https://www.softlist.example/software/ollama/\"},"
            + "{\"n\":\"Open WebUI\",\"s\":\"open-webui\",\"c\":\"Künstliche Intelligenz\",\"v\":\"0.11.1\",\"d\":\"https://www.softlist.example/software/open-webui/\"},"
            + "{\"n\":\"OpenRGB\",\"s\":\"openrgb\",\"c\":\"System & Dateien\",\"v\":\"0.9.2\",\"d\":\"https://www.softlist.example/software/openrgb/\"},"
            + "{\"n\":\"OpenSCAD\",\"s\":\"openscad\",\"c\":\"Grafik & Design\",\"v\":\"2021.01\",\"d\":\"https://www.softlist.example/software/openscad/\"},"
            + "{\"n\":\"OpenShot Video Editor\",\"s\":\"openshot\",\"c\":\"Medien & Video\",\"v\":\"3.5.1\",\"d\":\"https://www.softlist.example/software/openshot/\"},"
            + "{\"n\":\"PeaZip\",\"s\":\"peazip\",\"c\":\"System & Dateien\",\"v\":\"11.2.0\",\"d\":\"https://www.softlist.example/software/peazip/\"},"
            + "{\"n\":\"PostgreSQL\",\"s\":\"postgresql\",\"c\":\"Entwicklung & Server\",\"v\":\"18.6\",\"d\":\"https://www.softlist.example/software/postgresql/\"},"
            + "{\"n\":\"PuTTY\",\"s\":\"putty\",\"c\":\"Netzwerk & Fernwartung\",\"v\":\"0.83\",\"d\":\"https://www.softlist.example/software/putty/\"},"
            + "{\"n\":\"Python für Windows\",\"s\":\"python\",\"c\":\"Entwicklung & Server\",\"v\":\"3.14.7\",\"d\":\"https://www.softlist.example/software/python/\"},"
            + "{\"n\":\"QGIS\",\"s\":\"qgis\",\"c\":\"Grafik & Design\",\"v\":\"3.40.6\",\"d\":\"https://www.softlist.example/software/qgis/\"},"
            + "{\"n\":\"Qalculate!\",\"s\":\"qalculate\",\"c\":\"Büro & Office\",\"v\":\"5.12.0\",\"d\":\"https://www.softlist.example/software/qalculate/\"},"
            + "{\"n\":\"Rufus\",\"s\":\"rufus\",\"c\":\"System & Dateien\",\"v\":\"4.15\",\"d\":\"https://www.softlist.example/software/rufus/\"},"
            + "{\"n\":\"RustDesk\",\"s\":\"rustdesk\",\"c\":\"Netzwerk & Fernwartung\",\"v\":\"1.4.9\",\"d\":\"https://www.softlist.example/software/rustdesk/\"},"
            + "{\"n\":\"ScreenToGif\",\"s\":\"screentogif\",\"c\":\"Bildschirmfoto & Aufnahme\",\"v\":\"2.43.2\",\"d\":\"https://www.softlist.example/software/screentogif/\"},"
            + "{\"n\":\"Scribus\",\"s\":\"scribus\",\"c\":\"Büro & Office\",\"v\":\"1.6.3\",\"d\":\"https://www.softlist.example/software/scribus/\"},"
            + "{\"n\":\"ShareX\",\"s\":\"sharex\",\"c\":\"Bildschirmfoto & Aufnahme\",\"v\":\"21.0.0\",\"d\":\"https://www.softlist.example/software/sharex/\"},"
            + "{\"n\":\"Shotcut\",\"s\":\"shotcut\",\"c\":\"Medien & Video\",\"v\":\"26.8.1\",\"d\":\"https://www.softlist.example/software/shotcut/\"},"
            + "{\"n\":\"Signal Desktop\",\"s\":\"signal-desktop\",\"c\":\"E-Mail & Kommunikation\",\"v\":\"8.25.0\",\"d\":\"https://www.softlist.example/software/signal-desktop/\"},"
            + "{\"n\":\"SpaceSniffer\",\"s\":\"spacesniffer\",\"c\":\"System & Dateien\",\"v\":\"1.3.0.2\",\"d\":\"https://www.softlist.example/software/spacesniffer/\"},"
            + "{\"n\":\"Strawberry Music Player\",\"s\":\"strawberry\",\"c\":\"Musik & Audio\",\"v\":\"1.2.28\",\"d\":\"https://www.softlist.example/software/strawberry/\"},"
            + "{\"n\":\"SumatraPDF\",\"s\":\"sumatrapdf\",\"c\":\"Text & Notizen\",\"v\":\"3.6.1\",\"d\":\"https://www.softlist.example/software/sumatrapdf/\"},"
            + "{\"n\":\"Syncthing\",\"s\":\"syncthing\",\"c\":\"Datei-Transfer & Download\",\"v\":\"2.1.3\",\"d\":\"https://www.softlist.example/software/syncthing/\"},"
            + "{\"n\":\"Tesseract OCR\",\"s\":\"tesseract\",\"c\":\"Entwicklung & Server\",\"v\":\"5.5.3\",\"d\":\"https://www.softlist.example/software/tesseract/\"},"
            + "{\"n\":\"Tor Browser\",\"s\":\"tor-browser\",\"c\":\"Browser\",\"v\":\"14.0.6\",\"d\":\"https://www.softlist.example/software/tor-browser/\"},"
            + "{\"n\":\"TreeSize Free\",\"s\":\"treesize\",\"c\":\"System & Dateien\",\"v\":\"4.8.1\",\"d\":\"https://www.softlist.example/software/treesize/\"},"
            + "{\"n\":\"VLC Media Player\",\"s\":\"vlc\",\"c\":\"Medien & Video\",\"v\":\"3.0.23\",\"d\":\"https://www.softlist.example/software/vlc/\"},"
            + "{\"n\":\"VSCodium\",\"s\":\"vscodium\",\"c\":\"Text & Notizen\",\"v\":\"1.126.04524\",\"d\":\"https://www.softlist.example/software/vscodium/\"},"
            + "{\"n\":\"Ventoy\",\"s\":\"ventoy\",\"c\":\"System & Dateien\",\"v\":\"1.1.17\",\"d\":\"https://www.softlist.example/software/ventoy/\"},"
            + "{\"n\":\"VeraCrypt\",\"s\":\"veracrypt\",\"c\":\"Sicherheit & Datenschutz\",\"v\":\"1.26.29\",\"d\":\"https://www.softlist.example/software/veracrypt/\"},"
            + "{\"n\":\"VirtualBox\",\"s\":\"virtualbox\",\"c\":\"System & Dateien\",\"v\":\"7.2.16\",\"d\":\"https://www.softlist.example/software/virtualbox/\"},"
            + "{\"n\":\"WinDirStat\",\"s\":\"windirstat\",\"c\":\"System & Dateien\",\"v\":\"2.3\",\"d\":\"https://www.softlist.example/software/windirstat/\"},"
            + "{\"n\":\"WinMerge\",\"s\":\"winmerge\",\"c\":\"Datei-Transfer & Download\",\"v\":\"2.16.50\",\"d\":\"https://www.softlist.example/software/winmerge/\"},"
            + "{\"n\":\"WinSCP\",\"s\":\"winscp\",\"c\":\"Datei-Transfer & Download\",\"v\":\"6.5.6\",\"d\":\"https://www.softlist.example/software/winscp/\"},"
            + "{\"n\":\"Windows Terminal\",\"s\":\"windows-terminal\",\"c\":\"System & Dateien\",\"v\":\"1.23\",\"d\":\"https://www.softlist.example/software/windows-terminal/\"},"
            + "{\"n\":\"Wireshark\",\"s\":\"wireshark\",\"c\":\"Netzwerk & Fernwartung\",\"v\":\"4.6.5\",\"d\":\"https://www.softlist.example/software/wireshark/\"},"
            + "{\"n\":\"XAMPP\",\"s\":\"xampp\",\"c\":\"Entwicklung & Server\",\"v\":\"8.2.12\",\"d\":\"https://www.softlist.example/software/xampp/\"},"
            + "{\"n\":\"Xournal++\",\"s\":\"xournalpp\",\"c\":\"Büro & Office\",\"v\":\"1.3.7\",\"d\":\"https://www.softlist.example/software/xournalpp/\"},"
            + "{\"n\":\"Zettlr\",\"s\":\"zettlr\",\"c\":\"Text & Notizen\",\"v\":\"3.4.1\",\"d\":\"https://www.softlist.example/software/zettlr/\"},"
            + "{\"n\":\"Zotero\",\"s\":\"zotero\",\"c\":\"Text & Notizen\",\"v\":\"10.0.1\",\"d\":\"https://www.softlist.example/software/zotero/\"},"
            + "{\"n\":\"darktable\",\"s\":\"darktable\",\"c\":\"Grafik & Design\",\"v\":\"5.0.1\",\"d\":\"https://www.softlist.example/software/darktable/\"},"
            + "{\"n\":\"dupeGuru\",\"s\":\"dupeguru\",\"c\":\"Datei-Transfer & Download\",\"v\":\"4.3.1\",\"d\":\"https://www.softlist.example/software/dupeguru/\"},"
            + "{\"n\":\"mpv\",\"s\":\"mpv\",\"c\":\"Medien & Video\",\"v\":\"0.40.0\",\"d\":\"https://www.softlist.example/software/mpv/\"},"
            + "{\"n\":\"opencode\",\"s\":\"opencode\",\"c\":\"Entwicklung & Server\",\"v\":\"1.18.23\",\"d\":\"https://www.softlist.example/software/opencode/\"},"
            + "{\"n\":\"qBittorrent\",\"s\":\"qbittorrent\",\"c\":\"Datei-Transfer & Download\",\"v\":\"5.2.3\",\"d\":\"https://www.softlist.example/software/qbittorrent/\"},"
            + "{\"n\":\"rclone\",\"s\":\"rclone\",\"c\":\"Datei-Transfer & Download\",\"v\":\"1.75.0\",\"d\":\"https://www.softlist.example/software/rclone/\"},"
            + "{\"n\":\"yt-dlp\",\"s\":\"yt-dlp\",\"c\":\"Medien & Video\",\"v\":\"2026.08.19\",\"d\":\"https://www.softlist.example/software/yt-dlp/\"}"
            + "]}";

        /// <summary>
        /// Turns a name into a comparison key by lowercasing it with the invariant culture and
        /// deleting every character outside a-z and 0-9; for example, "Foo-Bar 2.0 (x64)" becomes
        /// "foobar20x64". Null gives the empty string. A name made only of punctuation or non-ASCII
        /// letters also ends up empty, and both callers treat an empty key as unusable.
        /// </summary>
        private static string Normalize(string s)
        {
            if (s == null) return "";
            return NonAlnum.Replace(s.ToLowerInvariant(), "");
        }

        /// <summary>
        /// Returns the distinct lowercase words of a name, where a word is a run of at least two
        /// ASCII letters or digits. For example, "Foo Bar-2 X 10" gives {"foo", "bar", "10"},
        /// because "2" and "x" are single characters. Null yields an empty set, and the HashSet
        /// drops repeated words.
        /// </summary>
        private static HashSet<string> Tokens(string s)
        {
            var set = new HashSet<string>();
            if (s == null) return set;
            // Lowercasing comes first because the pattern only matches lowercase letters. Without
            // it, "FooBar" would yield just "oo" and "ar".
            foreach (Match m in WordSplit.Matches(s.ToLowerInvariant()))
                set.Add(m.Value);
            return set;
        }

        /// <summary>
        /// Reads one uninstall key and adds an entry, keyed by its normalized name, for each subkey
        /// that has a usable DisplayName. Errors are caught at three levels: opening the key,
        /// listing its subkeys, and reading each subkey. One unreadable subkey therefore only skips
        /// that subkey, and a missing or inaccessible key adds nothing. Because the dictionary is
        /// shared across calls, entries from earlier calls take precedence over later duplicates.
        /// </summary>
        private static void ReadUninstallKey(RegistryKey root, string subPath, Dictionary<string, ProgramInfo> map)
        {
            try
            {
                // OpenSubKey returns null for a key that does not exist; the next line handles
                // that case.
                using (RegistryKey uk = root.OpenSubKey(subPath))
                {
                    if (uk == null) return;
                    string[] names;
                    try { names = uk.GetSubKeyNames(); } catch { return; }
                    foreach (string sub in names)
                    {
                        try
                        {
                            using (RegistryKey sk = uk.OpenSubKey(sub))
                            {
                                if (sk == null) continue;
                                string display = sk.GetValue("DisplayName") as string;
                                // Entries without a DisplayName string, or with a name longer than
                                // 120 characters, are skipped. A value stored with a non-string
                                // registry type also counts as missing, because the as cast yields
                                // null.
                                if (string.IsNullOrEmpty(display) || display.Length > 120) continue;
                                // A missing or non-string DisplayVersion becomes the empty string.
                                // That empty string marks the version as unknown and lets a later
                                // duplicate supply one.
                                string version = (sk.GetValue("DisplayVersion") as string) ?? "";
                                string key = Normalize(display);
                                // A name that normalizes to nothing, such as one written only in
                                // non-ASCII letters, cannot serve as a key and is skipped.
                                if (key.Length == 0) continue;
                                ProgramInfo existing;
                                // Two entries whose names differ only in case, spacing or
                                // punctuation share one key and are merged. The first display name
                                // seen is kept, and only an empty version may be filled in from
                                // the later entry.
                                if (map.TryGetValue(key, out existing))
                                {
                                    // Holt eine fehlende Version nach.
                                    if (existing.Version == "" && version != "") existing.Version = version;
                                }
                                else
                                {
                                    // Only the version is trimmed. The display name is stored as
                                    // read, and FindMatch later normalizes and splits it.
                                    map[key] = new ProgramInfo(display, version.Trim());
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Matching runs three tests per installed entry and returns the first entry that passes
        /// any of them, so the order of the dictionary values decides between several candidates.
        /// The tests are: an exact match of the normalized names; the tool's normalized name
        /// contained in the program's, but only from four characters on; or all the words of one
        /// name found among the other's, counting words of at least three characters and the
        /// program's only before its version number, so that one shared vendor or generic word
        /// such as "microsoft" or "windows" is not enough. For example, "7-Zip" normalizes to
        /// "7zip" (four characters), so "7-Zip 26.02 (x64)" -&gt; "7zip2602x64" matches by
        /// containment. A shorter key such as "jan" from "Jan" skips containment, and must match
        /// exactly or by the word "jan".
        /// </summary>
        private static ProgramInfo FindMatch(ToolItem tool, List<ProgramInfo> installed)
        {
            string key = Normalize(tool.Name);
            // A tool name with no ASCII letters or digits is never matched, rather than being
            // compared with an empty key.
            if (key.Length == 0) return null;
            var tokens = Tokens(tool.Name);
            // Words under three characters are removed, so a tool named "Ab Cde" contributes only
            // "cde" to the word test.
            tokens.RemoveWhere(t => t.Length < 3);
            foreach (ProgramInfo p in installed)
            {
                string n = Normalize(p.Name);
                // All three tests run for each program before moving to the next one. An earlier
                // program that passes only the weaker word test therefore wins over a later
                // program whose name matches exactly.
                if (n == key) return p;
                // Containment runs one way only: the program's key must contain the tool's key,
                // not the reverse.
                if (key.Length >= 4 && n.Contains(key)) return p;
                // A tool whose name has no word of three or more characters skips the word test
                // entirely.
                if (tokens.Count > 0)
                {
                    // Splitting on the first digits-dot-digit sequence keeps only the text before
                    // the version. For example, "Foo Bar 2.5 (x64)" gives "Foo Bar " and the words
                    // {"foo", "bar"}. A name with no such sequence is used whole, so words like
                    // "x64" stay in.
                    var nTokens = Tokens(VersionStart.Split(p.Name)[0]);
                    nTokens.RemoveWhere(t => t.Length < 3);
                    // Either word set may be the subset. Tool words {"foo","bar"} match a program
                    // "Foo Bar Portable" by the first test, and tool words {"foo","bar","studio"}
                    // match a program "Foo Bar 3.0" by the second. The Count check on the program
                    // side matters because an empty set is a subset of every set: a program with
                    // no qualifying words before its version would otherwise match every tool. The
                    // tool side is already known to be non-empty.
                    if (tokens.IsSubsetOf(nTokens) || (nTokens.Count > 0 && nTokens.IsSubsetOf(tokens))) return p;
                }
            }
            // No program passed any test, so Build leaves the tool's installed flag and local
            // version untouched.
            return null;
        }

        /// <summary>
        /// Downloads the manifest text with a plain GET and returns it decoded as UTF-8, whatever
        /// charset the server declares. Timeout bounds the wait for the response and
        /// ReadWriteTimeout bounds each stream read, both at 10000 milliseconds (10 seconds).
        /// Network errors, timeouts and HTTP error status codes surface as exceptions from
        /// GetResponse or the reads. Build catches them and falls back to the embedded list.
        /// </summary>
        private static string Fetch(string url)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Timeout = 10000;
            req.ReadWriteTimeout = 10000;
            req.UserAgent = "Softlist-Checker/1.0 (lokal, keine Datenuebertragung)";
            // The Accept header only asks for JSON. The body is returned as read, and
            // JsonParser.ParseManifest in Build decides whether it is a usable manifest.
            req.Accept = "application/json";
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (Stream s = resp.GetResponseStream())
            using (var sr = new StreamReader(s, Encoding.UTF8))
                return sr.ReadToEnd();
        }

        /// <summary>
        /// Runs the whole scan and returns its result. Registry and manifest failures are caught,
        /// and only a missing tool list is reported, through res.Message. A null or empty manifest
        /// URL skips the network and goes straight to the embedded list. The order of steps
        /// matters: programs are collected before matching, and the manifest is stored in the
        /// result before its tools are modified, so the result carries the updated tool objects.
        /// </summary>
        public static ScanResult Build(string manifestUrl)
        {
            var res = new ScanResult();
            var programs = new Dictionary<string, ProgramInfo>();
            // The four reads cover the machine-wide and per-user uninstall keys, each in the
            // native and the WOW6432Node view. Since they share one dictionary, a program listed
            // in several places counts once, and the first location read supplies its display
            // name.
            ReadUninstallKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", programs);
            ReadUninstallKey(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", programs);
            ReadUninstallKey(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", programs);
            ReadUninstallKey(Registry.CurrentUser, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", programs);
            // ProgramCount is the number of distinct normalized names, not the number of registry
            // subkeys read.
            res.ProgramCount = programs.Count;

            Manifest m = null;
            if (!string.IsNullOrEmpty(manifestUrl))
            {
                try
                {
                    // Any exception from the download or the parse is caught below and leaves m
                    // null. Live is set only when parsing returned a manifest.
                    string json = Fetch(manifestUrl);
                    m = JsonParser.ParseManifest(json);
                    if (m != null) res.Live = true;
                }
                catch { m = null; }
            }
            // The embedded list is used only when no live manifest was obtained: no URL was given,
            // or fetching or parsing failed or returned null.
            if (m == null && !string.IsNullOrEmpty(EmbeddedJson))
            {
                // Wenn das Live-Manifest nicht lesbar ist, nimmt der Checker
                // die eingebaute Fallback-Liste.
                try
                {
                    m = JsonParser.ParseManifest(EmbeddedJson);
                    // FellBack is set only when the embedded list parses to at least one tool. An
                    // empty result here leads to the message below with FellBack false.
                    if (m != null && m.Tools.Count > 0) res.FellBack = true;
                }
                catch { m = null; }
            }
            // The manifest is stored even when it is null or has no tools, before the check that
            // may return early.
            res.Manifest = m;

            // A missing manifest and a manifest with no tools both end the scan here. No tool
            // links are built, and Live and FellBack keep whatever the loading steps set.
            if (m == null || m.Tools.Count == 0)
            {
                res.Message = "Die Programmliste konnte nicht geladen werden. "
                            + "Bitte Internetverbindung prüfen und erneut versuchen.";
                return res;
            }

            // An empty manifest domain is replaced by the built-in site address for the links
            // built below.
            string domain = (m.Domain != "" ? m.Domain : "https://www.softlist.example");
            // The program values are copied once into a list, so every tool is matched against the
            // same sequence. FindMatch's first-hit rule depends on this order.
            var progList = new List<ProgramInfo>(programs.Values);
            foreach (ToolItem tool in m.Tools)
            {
                var hit = FindMatch(tool, progList);
                if (hit != null)
                {
                    // Only matched tools are changed. A matched program with no known version
                    // gives an empty LocalVersion.
                    tool.Installed = true;
                    tool.LocalVersion = hit.Version;
                }
                // A page link is kept only if it is an absolute http or https address, compared
                // case-insensitively. An empty or relative link is rebuilt; for example, slug
                // "abc" gives domain + "/software/abc/".
                if (tool.PageUrl == "" || !(tool.PageUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                                            || tool.PageUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                    tool.PageUrl = domain + "/software/" + tool.Slug + "/";
                // The download link is always replaced, whatever the manifest contained, with the
                // domain's track.php address and the slug as the tool query value; for example,
                // domain + "/track.php?tool=abc".
                tool.DownloadUrl = domain + "/track.php?tool=" + tool.Slug;
            }

            // Message is not assigned on this path. The caller tells the live and fallback cases
            // apart through Live and FellBack.
            return res;
        }
    }
}
