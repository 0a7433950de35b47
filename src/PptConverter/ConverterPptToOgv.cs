/*
 * Records one uploaded file per run and, for PowerPoint input, exports its slides to images. The
 * arguments are the input path, user, account, output directory and description. Main creates the
 * root output folder, then calls GeneratePathName and PowerPointDump.MyDump only for .ppt/.pps
 * files. It always finishes with XmlAppendNode, which appends an entry to conversion_history.xml
 * and creates that file first if needed. Progress goes to log.txt, and failures set exit code 1
 * without rethrowing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Text;
using PptConverter.PowerPointDump;


namespace PptConverter{
	static class Program{

     	/// <summary>
     	/// Relative path, so the history file is resolved against the current working directory,
     	/// like log.txt and convertedFiles.
     	/// </summary>
     	static string XmlHistory="conversion_history.xml";

		static void Main(string[] args){
			try{
		         File.AppendAllText("log.txt", "-----------   Start    ------------\n");
		         // Starts at 1, so the input path in args[0] is never unescaped; every other
		         // argument is URL-decoded and then has any remaining "%20" turned into spaces.
		         for(int i=1;i<args.Length;i++){
		         	args[i]=Uri.UnescapeDataString(args[i]);
		         	args[i]=args[i].Replace("%20"," ");
		         }
		         // With no arguments, a fixed default input path is used.
		         string FilePathName=args.Length>0 ? args[0] : "input_file\\1139730578_1156834513_494678466_52471923_Haivogliadigiocare.pps";
		         string FileName=Path.GetFileName(FilePathName);
		         string RootOutputDir="convertedFiles";
		         string OutputDir=args.Length>3 ? args[3] : "";
		         // When fewer than five arguments are given, reading args[4] throws and the
		         // argument count is written instead.
		         try{
		            File.AppendAllText("parametri.txt", args[4]);
		         }catch(Exception e){
		            File.AppendAllText("parametri.txt", args.Length.ToString());
		         }

		         string User=args.Length>1 ? args[1] : "";
		         string Account=args.Length>2 ? args[2] : "";
		         string Description=args.Length>4 ? args[4] : "";

		         if(!Directory.Exists(RootOutputDir)){
		            File.AppendAllText("log.txt", "\n\rcreo "+RootOutputDir);
		            Directory.CreateDirectory(RootOutputDir);
		         }

		         // A missing input gets no history entry and ends with exit code 1.
		         if(File.Exists(FilePathName)){
		            //Creo la cartella che conterrà le slide (se il file è di tipo PowerPoint)
		            string CurrentOutputDir=RootOutputDir;
		            // Other file types skip slide export but still get a history entry, with
		            // converted="false".
		            if(isPowerPointFile(FilePathName)){
		               //La creazione della cartella avviene sempre in un path unico
		               CurrentOutputDir=GeneratePathName(FileName,RootOutputDir);
		               File.AppendAllText("log.txt", "\n\rProvo a creare la cartella per le slide "+CurrentOutputDir);
		               Directory.CreateDirectory(CurrentOutputDir);
		               File.AppendAllText("log.txt", "\n\rCartella Creata");
		               // MyDump returns 0 on any failure; the count is only logged, and the
		               // history entry is still written.
		               int slideNumber=PowerPointDump.PowerPointDump.Instance.MyDump(FilePathName, CurrentOutputDir , 800, 600);
		               File.AppendAllText("log.txt", "\n\rCreate "+slideNumber+"slides");
		            }
		            XmlAppendNode(FilePathName, FileName, OutputDir, Account, User, Description);
		         }else{
		            Console.WriteLine("Attenzione il file "+FilePathName+"non esiste");
		            File.AppendAllText("log.txt", "Main: Attenzione il file "+FilePathName+"non esiste");
		            Environment.ExitCode=1;
		         }
		      }catch(Exception e){
		         Console.WriteLine("Si è verificato un errore di carattere generale ");
		         File.AppendAllText("log.txt","Si è verificato un errore di carattere generale ");
		         Environment.ExitCode=1;
		      }
		   }

		static string GeneratePathName(string NomeFile ,string BaseOutputDir){
		    int i=0;
		    string folderName=""; 
		    do{
		      // The name joins the file name, the current time and three hash numbers, and the
		      // loop repeats until no folder of that name exists under BaseOutputDir.
		      folderName= NomeFile + "-" + DateTime.Now.ToString() + "-" + new Random(999999999).GetHashCode().ToString() +"-" +
		           new Random(999999999).GetHashCode().ToString() +"-"+
		           new Random(999999999).GetHashCode().ToString();
		      i=i+1;
                      // Characters that the file name or the culture's date format can contain,
                      // such as '.', '/', ':' and spaces, become '_', so "a.ppt" starts the folder
                      // as "a_ppt-".
                      folderName=folderName.Replace('.','_');
                      folderName=folderName.Replace(' ','_');
                      folderName=folderName.Replace('/','_');
                      folderName=folderName.Replace('*','_');
                      folderName=folderName.Replace('?','_');
                      folderName=folderName.Replace('#','_');
                      folderName=folderName.Replace(':','_');
		   }while(Directory.Exists(Path.Combine(BaseOutputDir, folderName)));
		   return Path.Combine(BaseOutputDir, folderName);
		}
		
		/// <summary>
		/// Writes only the declaration and an open &lt;logs&gt; root; Close ends the open element,
		/// so XmlAppendNode can load the result and append children.
		/// </summary>
		static void XmlCreateMainXml(){
		   try{
		      XmlTextWriter writer =new XmlTextWriter(XmlHistory, Encoding.UTF8);
		      writer.Formatting=Formatting.Indented;
		      writer.WriteStartDocument();
		      writer.WriteStartElement("logs");
		      writer.Flush();
		      writer.Close();
		   }catch(Exception e){   
		      Console.WriteLine("Errore nella crazione xml principale");
		      Environment.ExitCode=1;
		   }
		}
/*
	<logs>
	   <upload
		filePath="input_file/loreto_error.ppt"
		fileName="loreto_error.ppt"
		converted="true"
		outputDir="upload_file/file/2008/04/5360/last/images/slides/4368"
		account="2008-05-28/./4368/file/file/original/loreto_error-2008-05-28 16_36_52-422824574-680587252-293308366.ppt"
		user="31"
		description="jg jg">
	   </upload>
	</logs>
*/
		static void XmlAppendNode(string FilePathName, string FileName, string OutputDir, string Account, string User, string Description){
		   // The whole history is loaded, extended by one <upload> element and saved back, so
		   // entries accumulate in call order.
		   try{
		      if(!File.Exists(XmlHistory))
		         XmlCreateMainXml();
		      XmlDocument doc = new XmlDocument();
		      // With no resolver, external DTDs or entities referenced by the file are not fetched
		      // while loading.
		      doc.XmlResolver=null;
		      doc.Load(XmlHistory);
		      XmlElement el=doc.CreateElement("upload");
		      el.SetAttribute("filePath", FilePathName);
		      el.SetAttribute("fileName", FileName);
		      el.SetAttribute("converted", (isPowerPointFile(FilePathName)==true)?"true":"false");
		      // Backslashes become forward slashes, the same convention MyDump uses for path_name.
		      el.SetAttribute("outputDir", OutputDir.Replace('\\','/'));
		      el.SetAttribute("account", Account);
		      el.SetAttribute("user", User);
		      el.SetAttribute("description", Description);
		      doc.DocumentElement.AppendChild(el);
		      doc.Save(XmlHistory);
		   }catch(Exception e){   
		      Console.WriteLine("XmlAppendNode Error");
		      Environment.ExitCode=1;
		   }
		}
		static bool isPowerPointFile(string s){
		   try{
		      // Any path shorter than five characters is rejected before taking the last four.
		      if(s.Length<5) return false;
		      string ext=s.Substring(s.Length-4,4);
		      // The test is case-insensitive on the last four characters: "deck.PPS" passes, while
		      // "deck.pptx" ends in "pptx" and fails.
		      if((ext.ToLower()==".ppt") ||(ext.ToLower()==".pps")){
		         return true;
		      }else return false;
		   }catch(Exception e){
		      File.AppendAllText("log.txt","isPowerPointFile(String s) function error");
		      return false;
		   }
		}
	}
}
