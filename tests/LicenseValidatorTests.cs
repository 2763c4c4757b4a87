using System;
using LicenseValidation;
using Xunit;

// Mono has been seen to crash when test classes first load the program's assemblies in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShutdownTimer.Tests
{
    public class LicenseValidatorTests
    {
        [Fact]
        public void RefusesMissingMalformedAndForeignLicences()
        {
            LicenseValidator validator = new LicenseValidator();

            validator.SetLicenseText("");
            Assert.False(validator.IsLicenseValid());

            validator.SetLicenseText("not a licence");
            Assert.False(validator.IsLicenseValid());

            validator.SetLicenseText(Convert.ToBase64String(new byte[64]));
            Assert.False(validator.IsLicenseValid());
        }
    }
}
