// Stand-in for PowerPoint's automation interface (Microsoft.Office.Interop.PowerPoint, Microsoft.Office.Core).
// PowerPoint, the host program, cannot run here. This counts a deck's slides from its bytes (RT_Slide records),
// exports each slide as a blank JPEG (no renderer) and shows the slide show as a borderless WinForms window.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Office.Core{
	/// <summary>
	/// Only the slide count comes from the deck here, and the show's window displays the current
	/// slide number as text, so each capture differs per slide.
	/// </summary>
	public enum MsoTriState{ msoFalse=0, msoTrue=-1 }
}

namespace Microsoft.Office.Interop.PowerPoint{
	using Microsoft.Office.Core;

	public enum PpSlideShowAdvanceMode{ ppSlideShowManualAdvance=1 }

	public class Application{
		public Application(){ Presentations=new Presentations(this); }
		public MsoTriState Visible{ get; set; }
		public Presentations Presentations{ get; }
		public Presentation ActivePresentation{ get; internal set; }
		/// <summary>
		/// Does nothing here, whereas PowerPoint's Quit closes the application.
		/// </summary>
		public void Quit(){}
	}
	public class ApplicationClass : Application{}

	public class Presentations{
		private readonly Application app;
		internal Presentations(Application app){ this.app=app; }
		public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow){
			byte[] data=File.ReadAllBytes(FileName);
			int count=0;
			for(int i=0;i+3<data.Length;i++)
				if(data[i]==0x0F && data[i+1]==0x00 && data[i+2]==0xEE && data[i+3]==0x03) count++;
			return app.ActivePresentation=new Presentation(count);
		}
	}

	public class Presentation{
		internal Presentation(int slides){
			Slides=new Slides(slides);
			SlideShowSettings=new SlideShowSettings(this);
		}
		public Slides Slides{ get; }
		public SlideShowSettings SlideShowSettings{ get; }
		public SlideShowWindow SlideShowWindow{ get; internal set; }
		public PageSetup PageSetup{ get; } = new PageSetup();
		public void Close(){ SlideShowWindow?.Close(); }
	}

	public class Slides{
		internal Slides(int count){ Count=count; }
		public int Count{ get; }
		/// <summary>
		/// The index is ignored and never range-checked, unlike PowerPoint, which rejects an index
		/// outside 1 to Count.
		/// </summary>
		public Slide Item(int index){ return new Slide(); }
	}

	public class Slide{
		public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight){
			using(Bitmap bitmap=new Bitmap(ScaleWidth, ScaleHeight)){
				using(Graphics g=Graphics.FromImage(bitmap)) g.Clear(Color.White);
				bitmap.Save(FileName, ImageFormat.Jpeg);
			}
		}
	}

	public class PageSetup{
		/// <summary>
		/// Fixed size here, whereas PowerPoint reports the deck's own slide size.
		/// </summary>
		public float SlideWidth{ get{ return 720; } }
		public float SlideHeight{ get{ return 540; } }
	}

	public class SlideShowSettings{
		private readonly Presentation pres;
		internal SlideShowSettings(Presentation pres){ this.pres=pres; }
		public PpSlideShowAdvanceMode AdvanceMode{ get; set; }
		public MsoTriState ShowWithAnimation{ get; set; }
		public SlideShowWindow Run(){ return pres.SlideShowWindow=new SlideShowWindow(); }
	}

	public class SlideShowWindow{
		private readonly Form form=new Form{ FormBorderStyle=FormBorderStyle.None, StartPosition=FormStartPosition.Manual,
			Bounds=Screen.PrimaryScreen.Bounds, BackColor=Color.White };
		internal SlideShowWindow(){
			View=new SlideShowView(form);
			form.Show();
			System.Windows.Forms.Application.DoEvents();
		}
		public float Width{ get{ return form.Width; } set{ form.Width=(int)value; } }
		public float Height{ get{ return form.Height; } set{ form.Height=(int)value; } }
		public int HWND{ get{ return form.Handle.ToInt32(); } }
		public SlideShowView View{ get; }
		internal void Close(){ form.Close(); }
	}

	// the show's current slide is written on its window
	public class SlideShowView{
		private readonly Label label=new Label{ Dock=DockStyle.Fill, TextAlign=ContentAlignment.MiddleCenter };
		private int slide;
		internal SlideShowView(Form form){ form.Controls.Add(label); }
		public void First(){ Show(1); }
		public void Next(){ Show(slide+1); }
		private void Show(int n){
			slide=n;
			label.Text=n.ToString();
			System.Windows.Forms.Application.DoEvents();
		}
	}
}
