/*
 * Turns a plate read into JSON text. LprRead holds the read, its two bitmaps and optional vehicle
 * details. Serialize maps these onto an LprReadJson record: the id and Guid become strings, both
 * images become base64 JPEG, text details are normalized by Beautify, and the vehicle type is
 * collapsed by MapVehicleType.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Linq;
using System.Drawing.Imaging;
using System.Globalization;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models
{
    /// <summary>
    /// These property names become the JSON keys, so PlateCountryCode and PlateIssuingEntity are
    /// emitted as PlateCountry and PlateStateProvince.
    /// </summary>
    public record LprReadJson(string ReferenceReadId, string ReferenceCameraId, DateTime ReadTimeUtc, string Plate,
                              string ContextImage, string PlateImage, string CameraName, string? VehicleColor, string? VehicleMake,
                                string? VehicleModel, string? VehicleType, string? PlateCountry, string? PlateStateProvince);

    public sealed class LprRead
    {
        /// <summary>
        /// Vehicle and plate-origin details are not set here; until assigned they stay null and
        /// serialize as "unknown" or "Unknown".
        /// </summary>
        public LprRead(int id, Guid camera, string cameraName, DateTime start, string plate, Bitmap contextImage, Bitmap plateImage)
        {
            Id = id;
            Camera = camera;
            Start = start;
            Plate = plate;
            ContextImage = contextImage;
            LprImage = plateImage;
            CameraName = cameraName;
        }

        public int Id { get; set; }
        public Guid Camera { get; set; }
        public DateTime Start { get; set; }
        public string Plate { get; set; }
        public Bitmap? ContextImage { get; set; }
        public Bitmap? LprImage { get; set; }
        public string CameraName { get; set; }

        public string? VehicleColor { get; set; }
        public string? VehicleMake { get; set; }
        public string? VehicleModel { get; set; }
        public string? VehicleType { get; set; }
        public string? PlateCountryCode { get; set; }
        public string? PlateIssuingEntity { get; set; }

        public string Serialize()
        {
            try
            {
                // The null-forgiving operators mean both images must be set before calling, since
                // the JPEG conversion uses them directly.
                return JsonSerializer.Serialize(new LprReadJson(Id.ToString(CultureInfo.CurrentCulture), Camera.ToString(), Start, Plate,
                    ConvertBitmapToBase64(ContextImage!), ConvertBitmapToBase64(LprImage!), CameraName,
                    VehicleColor: Beautify(VehicleColor), VehicleMake: Beautify(VehicleMake), VehicleModel: Beautify(VehicleModel),
                    VehicleType: MapVehicleType(VehicleType), PlateCountry: Beautify(PlateCountryCode), PlateStateProvince: Beautify(PlateIssuingEntity)));
            }
            catch (ArgumentException exception)
            {
                // Only ArgumentException is caught; the caller then gets an empty string instead
                // of an exception.
                Console.WriteLine(exception.Message);
                return string.Empty;
            }


        }
        /// <summary>
        /// Underscores become spaces; short results are uppercased, and longer ones are
        /// title-cased. For example, "us" becomes "US" and "dark_blue" becomes "Dark Blue". A null
        /// input gives lowercase "unknown".
        /// </summary>
        static string Beautify(string? rawInfo)
        {
            if (rawInfo is null)
                return "unknown";

            var info = rawInfo.Replace("_", " ");

            if (info.Length < 4)
                return info.ToUpper(CultureInfo.CurrentCulture);

            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(info);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Car" or an empty string falls through to
        /// "Other". Trailer variants fold into their base vehicle category.
        /// </summary>
        private static string MapVehicleType(string? vehicleType)
        {
            return vehicleType switch
            {
                null => "Unknown",
                "car" => "PassengerVehicle",
                "van" => "WorkVan",
                "bus" => "Bus",
                "truck" => "Truck",
                "car_with_trailer" => "PassengerVehicle",
                "non_identifiable_vehicle" => "Other",
                "truck_with_trailer" => "Truck",
                "semitrailer_truck" => "Truck",
                "motorcycle" => "Motorcycle",
                _ => "Other"
            };
        }
        /// <summary>
        /// Re-encodes the bitmap as JPEG in memory whatever its source format, then base64-encodes
        /// the bytes.
        /// </summary>
        private static string ConvertBitmapToBase64(Bitmap image)
        {
            using var ms = new MemoryStream();
            image.Save(ms, ImageFormat.Jpeg);
            return Convert.ToBase64String(ms.ToArray());
        }

    }
}
