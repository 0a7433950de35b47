/*
 * Turns a presentation into slide images through PowerPoint automation, reached through one lazily
 * created shared instance. Dump runs a slide show, resizes its window to the slide aspect ratio
 * and captures the window once per slide as PNG. MyDump asks PowerPoint to export each slide as a
 * JPG and writes a list.xml index beside them. MyDump is the method Program calls.
 */
using System;
using System.Drawing;
using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Text;

namespace PptConverter.PowerPointDump{
	public class PowerPointDump
	{
		private static PowerPointDump instance;

		private PowerPointDump()
		{
		}
		public static PowerPointDump Instance{
			get{
				// The instance is created on first access, with no locking.
				if(instance==null)
					instance=new PowerPointDump();
				return instance;
			}
		}
// e' la funzione originale che converte un ppt in immagini
        public int Dump(string path, string outpath, int width, int height, int screenwidth, int screenheight){
            PowerPoint.Application ppApp=new PowerPoint.ApplicationClass();
            ppApp.Visible=MsoTriState.msoTrue;
    		// Opened with a window, because the show window is captured from the screen.
    		PowerPoint.Presentation ppPres=ppApp.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoTrue, MsoTriState.msoTrue);
    		ppPres.SlideShowSettings.AdvanceMode=PowerPoint.PpSlideShowAdvanceMode.ppSlideShowManualAdvance;
    		ppPres.SlideShowSettings.ShowWithAnimation=MsoTriState.msoFalse;
    		ppApp.ActivePresentation.SlideShowSettings.Run();
            
            // Uses the larger ratio, so 800x600 on a 1024x768 screen gives 0.78 for both.
            double scalefactor=Math.Max((double)width/screenwidth, (double)height/screenheight);
 			double dblWidth=ppPres.SlideShowWindow.Width*scalefactor;
        	double dblHeight=ppPres.SlideShowWindow.Height*scalefactor;
			ppPres.SlideShowWindow.Width=Convert.ToSingle(dblWidth);
			ppPres.SlideShowWindow.Height=Convert.ToSingle(dblHeight);		
			double SlidesAspectRatio=ppPres.PageSetup.SlideWidth/ppPres.PageSetup.SlideHeight;
			
			//reverse scaling depending on slide aspect ratio
			if((dblHeight*SlidesAspectRatio)>dblWidth){
				dblHeight=dblWidth/SlidesAspectRatio;
			}else{
        		if((dblHeight*SlidesAspectRatio)<dblWidth){
					dblWidth=dblHeight*SlidesAspectRatio;
				}
        	}
			ppPres.SlideShowWindow.Width=Convert.ToSingle(dblWidth);
			ppPres.SlideShowWindow.Height=Convert.ToSingle(dblHeight);		
			
			int windowHandle=ppPres.SlideShowWindow.HWND;
			ppPres.SlideShowWindow.View.First();
			int numSlides=ppPres.Slides.Count;
     		for(int i=1;i<=numSlides;i++){
     			// The short pause gives the show time to draw the current slide before the
     			// capture.
     			System.Threading.Thread.Sleep(50);
     			Bitmap bitmap=ScreenCapturing.GetWindowCaptureAsBitmap(windowHandle);     			
     			System.IO.FileStream f=new System.IO.FileStream(System.IO.Path.Combine(outpath, "slide"+i+".png"), System.IO.FileMode.Create);
				bitmap.Save(f, System.Drawing.Imaging.ImageFormat.Png);
				f.Close();
				bitmap.Dispose();
				// Advances only after saving, so slideN.png holds slide N.
				ppPres.SlideShowWindow.View.Next();
     		}
     		ppPres.Close();
     		ppApp.Quit();
     		return numSlides;
		}
        public int MyDump(string path, string outpath, int width, int height){
        	XmlTextWriter writer=null;
        	PowerPoint.Application ppApp=null;
        	try{
        		 // list.xml is written inside the slide folder, and its root <documents> element
        		 // stays open until Close.
        		 writer =new XmlTextWriter(System.IO.Path.Combine(Environment.CurrentDirectory, outpath, "list.xml"), Encoding.UTF8);
	          	writer.Formatting=Formatting.Indented;
	          	writer.WriteStartDocument();
	          	writer.WriteStartElement("documents");

	            ppApp=new PowerPoint.ApplicationClass();
	            // Opened without a window, since Export renders slides directly at the requested
	            // size.
	            PowerPoint.Presentation ppPres=ppApp.Presentations.Open(System.IO.Path.Combine(Environment.CurrentDirectory, path), MsoTriState.msoFalse, MsoTriState.msoTrue, MsoTriState.msoFalse);
	    		for (int i=1; i<=ppPres.Slides.Count; i++){
		    		string slidePath=System.IO.Path.Combine(outpath, i+".jpg");
		    	    ppPres.Slides.Item(i).Export(System.IO.Path.Combine(Environment.CurrentDirectory, slidePath),"jpg",width,height);
					writer.WriteStartElement("slide");
					writer.WriteAttributeString("id", i.ToString());
					writer.WriteAttributeString("name", System.IO.Path.GetFileName(slidePath));
					//scrivo la directory con /
					writer.WriteAttributeString("path_name", (slidePath.Replace('\\','/')));
					writer.WriteEndElement();

		    	}
    			ppApp.Quit();

				writer.Flush();
				writer.Close();
				return ppPres.Slides.Count;
        	}catch(Exception e){
        		System.IO.File.AppendAllText("log.txt", "PowerpointDump.myDump() error");
        		if(writer!=null) writer.Close();
        		if(ppApp!=null) ppApp.Quit();
         		return 0;
        	}
        }
	}
}
