/*
 * Rotates PNG images carried as "data:image/png;base64," URIs and is the default formatter for
 * Image properties. The angle comes from the JSON argument string or, failing that, from an
 * ImgFormatterArguments object stored in the tag's output attributes. With neither, or with any
 * other kind of value, the input passes through unchanged. RotateImage decodes the payload, draws
 * it rotated onto a new bitmap and re-encodes it as PNG.
 */
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;

public class ImgFormatterPart : FieldFormatterPartBase<ImgFormatterArguments> {
	public const string Key =
		"DefaultImgFormatter";

	public override IReadOnlyList<PropertyType> DefaultForTypes =>
		new []{PropertyType.Image};

	public override CustomFormatter Descriptor =>
		new() {
			Id = Key,
			Name = RequisitesText.DefaultImgFormatter_Name,
			Description = RequisitesText.DefaultImgFormatter_Description,
			Arguments = new[] {
				new CustomFormatterArgument {
					Name = nameof(ImgFormatterArguments.RotateDeg_Z),
					Title = RequisitesText.DefaultImgFormatter_RotateDeg_Z_Title,
					Description = RequisitesText.DefaultImgFormatter_RotateDeg_Z_Description,
					Type = PropertyType.Double,
					ControlType = ControlType.NumberDouble,
					DefaultValue = 0
				}
			}
		};

	public static string RotateImage(string base64String, double degrees) {
		if (string.IsNullOrEmpty(base64String)) {
			throw new ArgumentNullException(nameof(base64String));
		}
		// Whole turns return the input string as it is, skipping the decode and re-encode.
		if (degrees == 0 || degrees % 360 == 0) {
			return base64String;
		}
		var data = Convert.FromBase64String(base64String);
		using var input = SKBitmap.Decode(data);
		// The canvas width and height swap when the angle is ±90 modulo 180. For example, a
		// 200×100 image at 90, 270 or -90 degrees gets a 100×200 canvas. Other angles keep the
		// source size.
		var intermed_len = Math.Abs(degrees % 180) != 90 ? input.Width : input.Height;
		var intermed_height = Math.Abs(degrees % 180) != 90 ? input.Height : input.Width;
		using var inputCopy = new SKBitmap(intermed_len, intermed_height, false);
		using var canvas = new SKCanvas(inputCopy);
		canvas.Clear(SKColors.Transparent);
		// Moving the origin to the canvas centre, rotating, and then shifting back by half the
		// source size turns the image about its own centre.
		canvas.Translate(intermed_len / 2f, intermed_height / 2f);
		canvas.RotateDegrees((float)degrees);
		canvas.Translate(-input.Width / 2f, -input.Height / 2f);
		canvas.DrawBitmap(input, 0, 0);
		canvas.Flush();
		using var intermed = SKImage.FromBitmap(inputCopy);
		using var output = intermed.Encode(SKEncodedImageFormat.Png, 100);
		var result = Convert.ToBase64String(output.ToArray());
		return result;
	}

	public override Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, string argsRaw) {
		ArgumentNullException.ThrowIfNull(model, nameof(model));
		if (!(fieldValue is string rawStr) || string.IsNullOrWhiteSpace(rawStr) || !rawStr.StartsWith("data:image/png;base64,")) {
			return Task.FromResult(fieldValue);
		}
		var args = string.IsNullOrWhiteSpace(argsRaw) ? null : DeserializeArgs(argsRaw);
		var structure = model.ParseContext.Structure;
		var currTag = structure[tagOrder];

		// The style-derived arguments apply only when the tag gave no argument string.
		if(args== null && currTag.OutputAttributes?.TryGetValue("FromStyleImgFormatterArgsKey", out object obj) == true)
		{
			args = (ImgFormatterArguments)obj;
		}

		if (args == null) {
			return Task.FromResult(fieldValue);
		}
		// Only the Base64 payload is rotated. The prefix is added back to the result below.
		string base64str = rawStr.Substring("data:image/png;base64,".Length, rawStr.Length- "data:image/png;base64,".Length);
		string result = RotateImage(base64str, args.RotateDeg_Z);

		return Task.FromResult((object)("data:image/png;base64,"+result));  
	}
}
