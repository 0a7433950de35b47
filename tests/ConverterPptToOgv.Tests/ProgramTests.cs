/*
 * Drives the converter end to end, through its entry point and through PowerPointDump.Instance,
 * then checks what it leaves in the working folder: a convertedFiles subfolder per deck holding
 * numbered JPEGs and a list.xml, a log.txt, and a conversion_history.xml with one upload element
 * per run. Decks are built from bare slide record headers, which the PowerPoint stub counts.
 * Parallel runs are disabled because every test changes the process-wide current directory and
 * exit code.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

namespace PptConverter.Tests{
	// Each test runs the program's Main in a scratch working folder, as a user runs it.
	public class ProgramTests : IDisposable{
		private readonly string previous=Environment.CurrentDirectory;

		public ProgramTests(){
			// A random temp folder per test instance, so files left by one test cannot satisfy
			// another test's assertions.
			string scratch=Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(scratch);
			Environment.CurrentDirectory=scratch;
		}
		public void Dispose(){ Environment.CurrentDirectory=previous; }

		static int Run(params string[] args){
			// ExitCode is process-wide, so it is reset before the call to avoid reading a stale
			// value and again afterwards so the test host does not exit with it.
			Environment.ExitCode=0;
			// Main is invoked by reflection with the args array as its single parameter, and its
			// outcome is read from Environment.ExitCode rather than from the invocation.
			typeof(PowerPointDump.PowerPointDump).Assembly.EntryPoint.Invoke(null, new object[]{args});
			int code=Environment.ExitCode;
			Environment.ExitCode=0;
			return code;
		}

		// a PowerPoint 97-2003 deck marks each slide with an RT_Slide record header
		static void Deck(string name, int slides){
			// Eight bytes per slide: the four marker bytes that the stub's Open counts, then a
			// zero length, so 3 slides give 24 bytes and a count of 3.
			byte[] slide={0x0F, 0x00, 0xEE, 0x03, 0, 0, 0, 0};
			File.WriteAllBytes(name, Enumerable.Repeat(slide, slides).SelectMany(b => b).ToArray());
		}

		static XmlElement[] Uploads(){
			XmlDocument doc=new XmlDocument();
			doc.Load("conversion_history.xml");
			return doc.SelectNodes("/logs/upload").Cast<XmlElement>().ToArray();
		}

		static void AssertImage(string path, int width, int height){
			using(Image image=Image.FromFile(path)){
				Assert.Equal(new Size(width, height), image.Size);
			}
		}

		[Fact]
		public void ConvertsEachDeckIntoItsOwnFolder(){
			Deck("deck.ppt", 3);
			Deck("SECOND.PPS", 2);
			// After the file come user, account, output folder and description, URL-encoded; the
			// history assertions below expect them decoded, e.g. acc%20uno becomes "acc uno".
			Assert.Equal(0, Run("deck.ppt", "31", "acc%20uno", "upload%2Fslides", "Prima%20prova"));
			Assert.Equal(0, Run("SECOND.PPS"));

			Assert.Equal(2, Directory.GetDirectories("convertedFiles").Length);
			// The folder name turns the extension dot into an underscore, keeps the case and adds
			// a suffix after a dash, so deck.ppt lands in deck_ppt-something.
			string deck=Directory.GetDirectories("convertedFiles", "deck_ppt-*").Single();
			for(int i=1;i<=3;i++) AssertImage(Path.Combine(deck, i+".jpg"), 800, 600);
			Assert.Equal(2, Directory.GetFiles(Directory.GetDirectories("convertedFiles", "SECOND_PPS-*").Single(), "*.jpg").Length);

			XmlDocument list=new XmlDocument();
			list.Load(Path.Combine(deck, "list.xml"));
			XmlNodeList slides=list.SelectNodes("/documents/slide");
			Assert.Equal(3, slides.Count);
			// path_name joins folder and file with a forward slash whatever the platform
			// separator.
			Assert.Equal(deck+"/2.jpg", ((XmlElement)slides[1]).GetAttribute("path_name"));
			Assert.Contains("Create 3slides", File.ReadAllText("log.txt"));

			XmlElement[] uploads=Uploads();
			Assert.Equal(2, uploads.Length);
			Assert.Equal("deck.ppt", uploads[0].GetAttribute("filePath"));
			Assert.Equal("deck.ppt", uploads[0].GetAttribute("fileName"));
			Assert.Equal("true", uploads[0].GetAttribute("converted"));
			Assert.Equal("upload/slides", uploads[0].GetAttribute("outputDir"));
			Assert.Equal("acc uno", uploads[0].GetAttribute("account"));
			Assert.Equal("31", uploads[0].GetAttribute("user"));
			Assert.Equal("Prima prova", uploads[0].GetAttribute("description"));
			// The second run passed only the file name, so only its converted flag is checked.
			Assert.Equal("true", uploads[1].GetAttribute("converted"));

			// a deck that PowerPoint can't open still leaves a closed list.xml behind
			Directory.CreateDirectory("refused");
			// Returns 0 even though the stub's File.ReadAllBytes fails on the missing deck.
			Assert.Equal(0, PowerPointDump.PowerPointDump.Instance.MyDump("assente.ppt", "refused", 800, 600));
			list.Load(Path.Combine("refused", "list.xml"));
			Assert.Equal(0, list.SelectNodes("/documents/slide").Count);
		}

		[Fact]
		public void RecordsFilesThatAreNotPowerPoint(){
			Directory.CreateDirectory("in");
			File.WriteAllText("in/notes.txt", "testo");
			File.WriteAllText("b.doc", "testo");
			Assert.Equal(0, Run("in/notes.txt", "12", "conto", "out", "note"));
			Assert.Equal(0, Run("b.doc"));

			// Files that are not decks create no output folder, yet each run exits with 0 and is
			// still recorded.
			Assert.Empty(Directory.GetDirectories("convertedFiles"));
			XmlElement[] uploads=Uploads();
			Assert.Equal(2, uploads.Length);
			// Comparing the whole OuterXml fixes the attribute order and shows that fileName keeps
			// only the last path component while filePath keeps the argument as given.
			Assert.Equal("<upload filePath=\"in/notes.txt\" fileName=\"notes.txt\" converted=\"false\" outputDir=\"out\" account=\"conto\" user=\"12\" description=\"note\" />",
				uploads[0].OuterXml);
			Assert.Equal("b.doc", uploads[1].GetAttribute("filePath"));
		}

		[Fact]
		public void RefusesAMissingFile(){
			// A missing input fails with 1 before any history file is written.
			Assert.Equal(1, Run("assente.ppt"));
			Assert.False(File.Exists("conversion_history.xml"));
		}

		[Fact]
		public void FailsOnAHistoryThatIsNotXml(){
			File.WriteAllText("notes.txt", "testo");
			File.WriteAllText("conversion_history.xml", "non xml");
			// A history that does not parse as XML makes the run fail with 1 even though the input
			// exists.
			Assert.Equal(1, Run("notes.txt"));
		}

		[Fact]
		public void DumpCapturesEachSlideOfTheShow(){
			Deck("deck.ppt", 3);
			Directory.CreateDirectory("shots");
			// Dump returns the number of slides captured; the PNGs are named slideN and keep the
			// 800x600 size passed in, not 1280x1024.
			Assert.Equal(3, PowerPointDump.PowerPointDump.Instance.Dump(Path.GetFullPath("deck.ppt"), "shots", 800, 600, 1280, 1024));
			for(int i=1;i<=3;i++) AssertImage(Path.Combine("shots", "slide"+i+".png"), 800, 600);
		}
	}
}
