// Stands in for CommunityToolkit.Maui.Camera (the package is not served) and for the phone's cameras: the
// provider lists a rear and a front camera, and CameraView.CaptureImage "takes" a portrait JPEG drawn with
// SkiaSharp (a figure and the camera's name and time), raised through MediaCaptured as the device would.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace CommunityToolkit.Maui.Core
{
	public enum CameraPosition { Unknown, Rear, Front }

	public class CameraInfo
	{
		public CameraInfo(string name, CameraPosition position) { Name = name; Position = position; }

		public string Name { get; }
		public CameraPosition Position { get; }
	}

	public interface ICameraProvider
	{
		IReadOnlyList<CameraInfo> AvailableCameras { get; }
		ValueTask RefreshAvailableCameras(CancellationToken token);
	}

	sealed class CameraProvider : ICameraProvider
	{
		public IReadOnlyList<CameraInfo> AvailableCameras { get; private set; }

		public ValueTask RefreshAvailableCameras(CancellationToken token)
		{
			// Always the same rear and front camera, whatever the device has; the toolkit's
			// provider fills this list from the device's own cameras.
			AvailableCameras = new[] { new CameraInfo("Câmera traseira", CameraPosition.Rear), new CameraInfo("Câmera frontal", CameraPosition.Front) };
			return ValueTask.CompletedTask;
		}
	}
}

namespace CommunityToolkit.Maui.Core.Primitives
{
	public class MediaCapturedEventArgs : EventArgs
	{
		public MediaCapturedEventArgs(Stream media) => Media = media;

		public Stream Media { get; }
	}
}

namespace CommunityToolkit.Maui.Views
{
	public class CameraView : View
	{
		public CameraInfo SelectedCamera { get; set; }

		public event EventHandler<MediaCapturedEventArgs> MediaCaptured;

		public ValueTask CaptureImage(CancellationToken token)
		{
			if (SelectedCamera == null)
				throw new InvalidOperationException("Nenhuma câmera selecionada.");
			// A drawn portrait stands in for a camera frame, and MediaCaptured fires before
			// CaptureImage returns.
			MediaCaptured?.Invoke(this, new MediaCapturedEventArgs(Fotografar(SelectedCamera.Name)));
			return ValueTask.CompletedTask;
		}

		static Stream Fotografar(string camera)
		{
			const int largura = 720, altura = 1280;
			using var bitmap = new SKBitmap(largura, altura);
			using (var canvas = new SKCanvas(bitmap))
			{
				using var fundo = new SKPaint { Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, altura),
					new[] { new SKColor(0x9C, 0xC9, 0xE8), new SKColor(0x3A, 0x5F, 0x7D) }, SKShaderTileMode.Clamp) };
				canvas.DrawRect(0, 0, largura, altura, fundo);
				using var pele = new SKPaint { Color = new SKColor(0xE0, 0xB0, 0x8A), IsAntialias = true };
				canvas.DrawOval(largura / 2f, altura * 0.42f, 170, 220, pele);
				using var roupa = new SKPaint { Color = new SKColor(0x2B, 0x3A, 0x55), IsAntialias = true };
				canvas.DrawOval(largura / 2f, altura * 0.95f, 330, 260, roupa);
				using var fonte = new SKFont(SKTypeface.Default, 32);
				using var texto = new SKPaint { Color = SKColors.White, IsAntialias = true };
				canvas.DrawText($"{camera} {DateTime.Now:dd/MM/yyyy HH:mm:ss}", 20, 50, SKTextAlign.Left, fonte, texto);
			}
			using var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
			return new MemoryStream(jpeg.ToArray());
		}
	}
}
