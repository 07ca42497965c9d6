/*
 * Defines the MvvmCross application object, whose constructor registers StartViewModel as the
 * first view model shown when the app start runs.
 */
using SellaZo;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen;
using Cirrious.MvvmCross.Plugins.Messenger;
using EvdaFen.Threading;
using EvdaFen.WebService;
using SellaZo.Services;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.IO.Compression;
using EvdaFen.Imaging.JpegTurbo;
using EvdaFen.Imaging;
using EvdaFen.Diagnostics;

public class App : MvxApplication
{
    public App()
    {
        this.RegisterAppStart<StartViewModel>();
    }
}
