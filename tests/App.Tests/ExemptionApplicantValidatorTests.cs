/*
 * Tests that run ExemptionApplicantValidator on ExemptionFormModel instances directly, with no
 * page. They find that a name alone is enough to pass, and that a missing name, a malformed email
 * or an end date before the start date each gives an error on that property.
 */
using System;
using EvtaZa.Data.FormModels;
using EvtaZa.ValidatorModels;
using Xunit;

namespace App.Tests
{
    public class ExemptionApplicantValidatorTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance per test, so each test gets its own validator.
        /// </summary>
        private readonly ExemptionApplicantValidator validator = new ExemptionApplicantValidator();

        [Fact]
        public void AnIncompleteApplicationWithANamePasses()
        {
            // Every field but the name is left unset, which shows that the other rules accept
            // empty values.
            Assert.True(validator.Validate(new ExemptionFormModel { NameOfApplicant = "Acme Transport" }).IsValid);
        }

        [Fact]
        public void NameIsRequired()
        {
            var result = validator.Validate(new ExemptionFormModel { Email = "info@acme.example" });

            Assert.Contains(result.Errors, e => e.PropertyName == nameof(ExemptionFormModel.NameOfApplicant));
        }

        [Fact]
        public void AMalformedEmailIsRefused()
        {
            var result = validator.Validate(new ExemptionFormModel { NameOfApplicant = "Acme", Email = "not-an-address" });

            Assert.Contains(result.Errors, e => e.PropertyName == nameof(ExemptionFormModel.Email));
        }

        [Fact]
        public void AnEndDateBeforeTheStartDateIsRefused()
        {
            // The end date of 1 February falls a month before the start date of 1 March.
            var result = validator.Validate(new ExemptionFormModel
            {
                NameOfApplicant = "Acme",
                ExemptionStartDate = new DateTime(2027, 3, 1),
                ExemptionEndDate = new DateTime(2027, 2, 1)
            });

            Assert.Contains(result.Errors, e => e.PropertyName == nameof(ExemptionFormModel.ExemptionEndDate));
        }
    }
}
