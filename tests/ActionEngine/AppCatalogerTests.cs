using System;
using System.Collections.Generic;
using System.Reflection;
using Evritra.Voice.ActionEngine.WindowManagement;
using Xunit;

namespace Evritra.Voice.Tests.ActionEngine
{
    /// <summary>
    /// Spoken app names against a catalogue: exact names, name fragments, misspellings, and a
    /// fragment several apps share (ambiguous: the candidates come back, no app is picked).
    /// </summary>
    public class AppCatalogerTests
    {
        private static AppCataloger WithCatalogue(params string[] appNames)
        {
            var cataloger = (AppCataloger)Activator.CreateInstance(typeof(AppCataloger), nonPublic: true);
            var apps = new SortedDictionary<string, AppLaunchParams>();
            foreach (string name in appNames)
            {
                apps[name] = new AppLaunchParams(name, AppLaunchParams.URI, "app:" + name);
            }
            Set(cataloger, "appExecList", apps);
            Set(cataloger, "reverseAppList", new SortedDictionary<string, string>());
            Set(cataloger, "appAliasList", new SortedDictionary<string, string>());
            typeof(AppCataloger).GetMethod("BuildFuzzyLookup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cataloger, null);
            return cataloger;
        }

        private static void Set(object target, string field, object value)
        {
            typeof(AppCataloger).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        [Theory]
        [InlineData("Paint", "paint")]
        [InlineData("chrome", "google chrome")]
        [InlineData("3d", "paint 3d")]
        [InlineData("notpad", "notepad")]
        public void SpokenName_FindsTheApp(string spoken, string expected)
        {
            var cataloger = WithCatalogue("paint", "paint 3d", "notepad", "google chrome", "microsoft word", "microsoft excel");

            Assert.True(cataloger.GetAppInfoFromNameOrAlias(spoken, out string appName, out AppLaunchParams info));
            Assert.Equal(expected, info.AppName);
        }

        [Fact]
        public void SharedFragment_ReturnsAllCandidatesAndNoApp()
        {
            var cataloger = WithCatalogue("paint", "notepad", "microsoft word", "microsoft excel");

            Assert.False(cataloger.GetAppInfoFromNameOrAlias("microsoft", out string appName, out AppLaunchParams info));
            Assert.Null(info);
            Assert.Equal("microsoft excel" + AppCataloger.FUZZ_DELIMITER + "microsoft word", appName);
        }

        [Fact]
        public void UnlikeAnyApp_FindsNothing()
        {
            var cataloger = WithCatalogue("paint", "notepad", "google chrome");

            Assert.False(cataloger.GetAppInfoFromNameOrAlias("calculator", out string appName, out AppLaunchParams info));
            Assert.Null(appName);
        }
    }
}
