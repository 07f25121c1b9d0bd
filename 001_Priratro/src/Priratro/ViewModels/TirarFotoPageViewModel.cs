/*
 * Runs a capture-and-crop photo screen and uploads the result. On first appearance the rear camera
 * is selected and FotoCaptured is subscribed to MediaCaptured, and the Foto command starts a
 * capture. FotoCaptured decodes the image, turns landscape frames upright, cuts out the centred
 * region matching the Quadro box, and stores the JPEG bytes both for the preview and in imageData.
 * ExibirCamera switches between live camera and preview. Enviar posts imageData, so it depends on
 * a capture having run first.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;
using Refit;
using SkiaSharp;
using System.Net;

namespace Priratro.ViewModels
{
  public partial class TirarFotoPageViewModel : BaseViewModel
  {
    /// <summary>
    /// Makes Appearing run its setup once; a repeated subscription would process each capture more
    /// than once.
    /// </summary>
    private bool iniciado = false;
    /// <summary>
    /// Holds the last cropped JPEG; it is written only by FotoCaptured and read by Enviar.
    /// </summary>
    private byte[] imageData;
            
    [ObservableProperty]
    private string arquivo = "";
    
    [ObservableProperty]
    private CameraView camera;

    [ObservableProperty]
    private BoxView quadro;

    [ObservableProperty]
    private ImageSource imagem;

    [ObservableProperty]
    private bool exibirCamera = true;

    [RelayCommand]
    private async Task Appearing()
    {
      if (iniciado)
        return;
      else
        iniciado = true;

      await Global.CameraProvider.RefreshAvailableCameras(CancellationToken.None);
      
      // When no camera reports the Rear position, FirstOrDefault yields null and that becomes
      // SelectedCamera.
      Camera.SelectedCamera = Global.CameraProvider.AvailableCameras.FirstOrDefault(b => b.Position == CameraPosition.Rear);
      Camera.MediaCaptured += FotoCaptured;
    }

    private void FotoCaptured(object sender, MediaCapturedEventArgs e)
    {
      // The processing reads view sizes and sets bound properties, so it runs on the dispatcher
      // when the event arrives on another thread; both branches do the same work.
      if (Application.Current.Dispatcher.IsDispatchRequired)
      {
        Application.Current.Dispatcher.Dispatch(() => 
        {
          var bitmap = SKBitmap.Decode(e.Media);
          // A 4000x3000 frame becomes 3000x4000, so the crop is always taken from a portrait
          // image.
          if (bitmap.Info.Width > bitmap.Info.Height)
            bitmap = RotateBitmap(bitmap, 90);

          // Bitmap pixels per view unit: a 3000-pixel-wide bitmap in a 375-wide Camera gives 8, so
          // a 300x200 Quadro maps to a 2400x1600 crop, keeping the box's aspect ratio.
          double relation = bitmap.Info.Width / Camera.Width;
          var quadroWidth = (int)(Quadro.Width * relation);
          var quadroHeigth = (int)(quadroWidth * (Quadro.Height / Quadro.Width));

          using (var pixmap = new SKPixmap(bitmap.Info, bitmap.GetPixels()))
          {
            // Centres the crop: for 3000x4000 and 2400x1600, top is 1200 and start is 300, giving
            // the rectangle (300,1200)-(2700,2800).
            var top = (bitmap.Info.Height - quadroHeigth) / 2;
            var start = (bitmap.Info.Width - quadroWidth) / 2;
            var subSet = new SKRectI(start, top, start + quadroWidth, top + quadroHeigth);

            var subSetMap = pixmap.ExtractSubset(subSet);
            var data = subSetMap.Encode(SKJpegEncoderOptions.Default);

            // The upload gets its own byte copy, while the preview factory opens a new stream over
            // data each time it is called.
            imageData = data.ToArray();
            Imagem = ImageSource.FromStream(() => data.AsStream());
            ExibirCamera = false;
          }
        });

        return;
      }

      // Same steps as the dispatched branch, run directly when already on the UI thread.
      var scaleBitmap = SKBitmap.Decode(e.Media);
      if (scaleBitmap.Info.Width > scaleBitmap.Info.Height)
        scaleBitmap = RotateBitmap(scaleBitmap, 90);

      double scaleRelation = scaleBitmap.Info.Width / Camera.Width;
      var scaleQuadroWidth = (int)(Quadro.Width * scaleRelation);
      var scaleQuadroHeigth = (int)(scaleQuadroWidth * (Quadro.Height / Quadro.Width));

      using (var pixmap = new SKPixmap(scaleBitmap.Info, scaleBitmap.GetPixels()))
      {
        var top = (scaleBitmap.Info.Height - scaleQuadroHeigth) / 2;
        var start = (scaleBitmap.Info.Width - scaleQuadroWidth) / 2;
        var subSet = new SKRectI(start, top, start + scaleQuadroWidth, top + scaleQuadroHeigth);

        var subSetMap = pixmap.ExtractSubset(subSet);
        var data = subSetMap.Encode(SKJpegEncoderOptions.Default);

        imageData = data.ToArray();
        Imagem = ImageSource.FromStream(() => data.AsStream());
        ExibirCamera = false;
      }
    }

    /// <summary>
    /// Sizes the output to the rotated bounding box using |cos| and |sin|, so at 90 degrees width
    /// and height swap. The canvas moves to the new centre, rotates, then steps back by half the
    /// original size, so the source is drawn centred.
    /// </summary>
    SKBitmap RotateBitmap(SKBitmap originalBitmap, float angleInDegrees)
    {
      double angleInRadians = Math.PI * angleInDegrees / 180;

      float sin = (float)Math.Abs(Math.Sin(angleInRadians));
      float cos = (float)Math.Abs(Math.Cos(angleInRadians));

      int origWidth = originalBitmap.Width;
      int origHeight = originalBitmap.Height;

      var newWidth = (int)(cos * origWidth + sin * origHeight);
      var newHeigh = (int)(cos * origHeight + sin * origWidth);

      var bitmap = new SKBitmap(newWidth, newHeigh);

      using (var canvas = new SKCanvas(bitmap))
      {
        // Leaves any area the rotated image does not cover transparent, which happens only at
        // angles that are not multiples of 90.
        canvas.Clear();

        canvas.Translate(newWidth / 2, newHeigh / 2);
        canvas.RotateDegrees(angleInDegrees);
        canvas.Translate(-origWidth / 2, -origHeight / 2);

        canvas.DrawBitmap(originalBitmap, SKPoint.Empty);
      }

      return bitmap;
    }

    [RelayCommand]
    private async Task Foto()
    {
      // The picture comes back through the MediaCaptured event, so cropping and the preview update
      // happen in FotoCaptured.
      await Camera.CaptureImage(CancellationToken.None);
    }

    [RelayCommand]
    private async Task Enviar()
    {
      AguardarControl.Show("Aguarde");

      try
      {
        await Services.ApiPriratro.Service.PostEnviarFoto(  
            Global.SeguradoCorrente.CodigoInstituicao,
            Global.SeguradoCorrente.Matricula,
            new StreamPart(new MemoryStream(imageData), "foto.jpg", "image/jpeg"));

        // Returns to the root page before showing the confirmation dialog.
        await Shell.Current.Navigation.PopToRootAsync();
        await DialogoControl.Open("Sua foto foi enviada.", false);
      }
      catch (Refit.ApiException apiException)
      {
        string erro = "";

        // A 500 or a body that is empty or not JSON shows a generic message, with the server's
        // ExceptionMessage when the body has one.
        if (apiException.StatusCode == HttpStatusCode.InternalServerError || PlataformaDigital.Models.ErroApi.Ler<PlataformaDigital.Models.ErroApi>(apiException.Content) is not { } erroApi)
        {
          var erroInterno = PlataformaDigital.Models.ErroApi.Ler<PlataformaDigital.Models.ErroInterno>(apiException.Content);
          erro = $"Ocorreu um erro inesperado: {erroInterno?.ExceptionMessage}";
        }
        else
        {
          // A parsed error without Details falls back to the ErroInterno ExceptionMessage from the
          // same body.
          if (string.IsNullOrEmpty(erroApi.Details))
          {
            var erroInterno = PlataformaDigital.Models.ErroApi.Ler<PlataformaDigital.Models.ErroInterno>(apiException.Content);
            erro = $"Ocorreu um erro inesperado: {erroInterno.ExceptionMessage}";
          }
          else
          {
            erro = erroApi.Details;
          }
        }

        await DialogoControl.Open(erro, false);
      }
      catch (System.Exception exception)
      {
        // Any non-API failure, such as a connection error, gets a fixed message.
        await DialogoControl.Open("Ocorreu um erro inesperado tentando acessar o servidor.", false);
      }

      // Reached after success or after either catch has shown its dialog.
      AguardarControl.Hide();
    }

    [RelayCommand]
    private void Cancelar()
    {
      // imageData keeps the previous crop until the next capture replaces it.
      ExibirCamera = true;
    }
  }
}
