/*
 * Holds process-wide settings as static members: folder and file paths, the update server address,
 * status icons and the table of known product codes with their display titles. The path properties
 * are recomputed on every read and resolve against the process's current working directory, so
 * changing that directory changes where they point. The icon and title tables are built once by
 * the static initializer on first use of the class. A failure to open an icon asset therefore
 * surfaces as a TypeInitializationException on whichever AppSettings member is touched first.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

using OfflinePatcher.Model;

using System;
using System.Collections.Generic;
using System.IO;

namespace OfflinePatcher.Core
{
    public static class AppSettings
    {
        /// <summary>
        /// Used only by ProductInfoFilePath; the folder part comes from ProductInfoFolder.
        /// </summary>
        private const string productInfoFileName = "info.json";


        /// <summary>
        /// The name is relative, so the result is the ProductInfo folder under whatever the current
        /// working directory is at the moment of each read.
        /// </summary>
        public static string ProductInfoFolder => Path.GetFullPath("ProductInfo");
        public static string ProductInfoFilePath => Path.Combine(ProductInfoFolder, productInfoFileName);
        /// <summary>
        /// Checks the disk on every access and caches nothing, so two reads can give different
        /// answers.
        /// </summary>
        public static bool ProductInfoFileExists => File.Exists(ProductInfoFilePath);


        /// <summary>
        /// Директория для сохранения всех патчей  и распакованных файлов, в разных подпапках.
        /// </summary>
        public static string UpdatesFolderPath => Path.GetFullPath("Updates");

        /// <summary>
        /// Директория для сохранения установочных пакетов.
        /// </summary>
        public static string DistrFolderPath => Path.Combine(UpdatesFolderPath, "Distr");

        /// <summary>
        /// Адрес сервера обновлений, из переменной окружения OFFLINEPATCHER_UPDATES_URL.
        /// </summary>
        public static string UpdatesUrl =>
            (Environment.GetEnvironmentVariable("OFFLINEPATCHER_UPDATES_URL") ?? "http://updates.example/patches").TrimEnd('/');

        /// <summary>
        /// Bitmaps keyed by icon kind. Only the two large icons are present, so a lookup with any
        /// other IconType value throws KeyNotFoundException. The avares URIs point into the
        /// application's embedded Avalonia resources.
        /// </summary>
        public static readonly Dictionary<IconType, Bitmap> Icons = new()
        {
            {
                IconType.LargeError,
                new Bitmap(AssetLoader.Open(new Uri("avares://OfflinePatcher/Assets/Images/Icon/large-error-icon.png")))
            },
            {
                IconType.LargeWarning,
                new Bitmap(AssetLoader.Open(new Uri("avares://OfflinePatcher/Assets/Images/Icon/large-warning-icon.png")))
            }
        };

        /// <summary>
        /// Supported product codes.
        /// </summary>
        public static readonly Dictionary<string, string> ProductTitles = new()
        {
            { "INMR", "Зеркало" },
            { "INSB", "Интерактивная песочница" },
            { "PLDT", "Занятия для интерактивного стола" },
            { "INTB", "Интерактивный стол" },

            //Санди
            { "SA01", "Сандия 01" },
            { "SA02", "Сандия 02" },

            //магиум
            { "INMA", "Магиум" },
            { "INMAfiveisles", "Магиум 5 островов" },
            { "INMAamazonica", "Магиум Амазоника" },
            { "INMAwordsour", "Магиум Речезаврика" },
            { "INMAtriz", "Магиум ТРИЗ" },
            { "INMAtarzania", "Магиум Тарзания" },
            { "INMAmusic", "Магиум Звукеан" },
            { "INMAcubisme", "Магиум Кубики Никитина" },
            { "INMAschool", "Магиум Подготовка к школе" },

            //Спортклубы
            { "INCL", "Интерактивный скалодром" },
            { "IH03", "Стрелялки" },
            { "INHT", "Бросалки" },
            { "INSL", "Интерактивная горка" },
            { "INSC", "Спортивный скалодром" },
            { "INSS", "Интерактивный физкультурный комплекс" },

            //Тетрадь Азбуки
            { "WL08", "ЗИД Метеостанция" },
            { "WL09", "ЗИД Экологика" },
            { "WLPRU", "ЗИД Профессии" },
            { "WL07", "ЗИД Английский язык" },
            { "WLDDU", "ЗИД Юнити.Демо" },
            { "WL06", "ЗИД Математика 5-7" },
            { "WL05", "ЗИД Безопасность" },
            { "WL04", "ЗИД Развитие речи 5-7" },
            { "WL03", "ЗИД Развитие речи 3-5" },
            { "WL02", "ЗИД Окружающий мир 5-7" },
            { "WL01", "ЗИД Окружающий мир 3-5" },
            { "PLEC", "ИиР Экологика" },
            { "SHOW", "ИиР Выставка" },
            { "PLDD", "ИиР Демо" },
            { "PLPRU", "ИиР Профессии" },
            { "PLEN", "ИиР Английский язык" },
            { "PLM1", "ИиР Математика" },
            { "PLDDU", "ИиР Юнити.Демо" },
            { "PLAD", "ИиР Тематические недели" },
            { "PLWS", "ИиР Метеостанция" },
            { "PLSF", "ИиР Безопасность" },
            { "PLSP", "ИиР Развитие речи" },
            { "PLWA", "ИиР Окружающий мир" },
            { "PLNEU", "ИиР Нейрологика" },
            { "MEDI", "ИиР Медицина" }
        };
    }
}
