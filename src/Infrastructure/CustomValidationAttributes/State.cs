/*
 * Validates a property by parsing its value as an integer id and asking the repository for that
 * state; a null value passes, while an unparsable value or an unknown id fails.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using PAB.DataAccess;

namespace PABHtml.Infrastructure.CustomValidationAttributes
{
    public class State : ValidationAttribute
    {
        public State(string msg = "Not valid") : base(msg) { }
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            try
            {
                int stateId = int.Parse(value.ToString());
                PABRepository repository = new PABRepository();
                PAB.Model.State state = repository.getStateById(stateId);
                if (state == null)
                {
                    return new ValidationResult(this.ErrorMessage);                  
                }
            }
            catch (Exception)
            {
                // A null value throws at ToString and passes here, while parse or lookup failures
                // on a non-null value return the error.
                if (value != null)
                {
                    return new ValidationResult(this.ErrorMessage);
                }
               
            }
            
            return ValidationResult.Success;
        }
    }
}
