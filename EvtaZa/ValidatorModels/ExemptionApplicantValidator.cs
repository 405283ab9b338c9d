/*
 * Validates the exemption form with FluentValidation: the applicant name is required, while email
 * format and date order are checked only when those values are present.
 */
using FluentValidation;
using EvtaZa.Data.FormModels;

namespace EvtaZa.ValidatorModels
{
    /// <summary>
    /// Checks only what must hold even for a draft; missing details are left to
    /// ExemptionService.CheckExemptionComplete.
    /// </summary>
    public class ExemptionApplicantValidator : AbstractValidator<ExemptionFormModel>
    {
        public ExemptionApplicantValidator()
        {
            RuleFor(x => x.NameOfApplicant).NotEmpty().WithMessage("Please enter the name of the applicant.");
            RuleFor(x => x.Email).EmailAddress().WithMessage("Please enter a valid email address.")
                .When(x => !string.IsNullOrEmpty(x.Email));
            // Equal dates pass, so an exemption that starts and ends on the same day is accepted.
            RuleFor(x => x.ExemptionEndDate).GreaterThanOrEqualTo(x => x.ExemptionStartDate)
                .WithMessage("The end date may not be before the start date.")
                .When(x => x.ExemptionStartDate.HasValue && x.ExemptionEndDate.HasValue);
        }
    }
}
