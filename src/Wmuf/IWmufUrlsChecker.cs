/*
 * Contract for checking a batch of URLs with WMUF KSN settings within a time limit, returning
 * CheckedUrl results.
 */
using System;
using System.Collections.Generic;
using Enterprise.Antiphishing.Interfaces;

namespace Enterprise.Scanning.Antiphishing.Wmuf
{
    public interface IWmufUrlsChecker
    {
        IEnumerable<CheckedUrl> CheckedUrlList(IEnumerable<string> urlList, WmufKsnSettings ksnSettings, TimeSpan checkTimeout);
    }
}
